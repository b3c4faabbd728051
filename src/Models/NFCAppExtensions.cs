/*
 * Declares a delegate type that takes no arguments and returns nothing, for scan-start callbacks.
 */
namespace CaltaRo.Models;
public delegate void StartNfCScan();

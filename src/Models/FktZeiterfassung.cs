/*
 * Declares an empty internal class with no members, state or behavior.
 */
using CaltaRo.Models;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using static SQLite.SQLite3;

namespace CaltaRo.Models;

internal class FktZeiterfassung
{
}

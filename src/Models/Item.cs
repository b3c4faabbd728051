/*
 * Plain data holder with six string properties and one bool, EigeneNachricht. No string has an
 * initializer, so all start as null.
 */
using CaltaRo.Models;
using System;
using System.Net.Security;

namespace CaltaRo.Models;

public class Item
{
    public string Guid { get; set; }
    public string Text { get; set; }
    public string Antwort { get; set; }
    public string VonName { get; set; }
    public string AnName { get; set; }
    public string Kostenstelle { get; set; }
    public bool EigeneNachricht { get; set; }

}

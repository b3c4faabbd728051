/*
 * Login payload whose property names f1 to f7 become the JSON keys when AnmeldungJson serializes
 * it; f7 defaults to Deklarationen.ModulGarraRio.
 */
using Newtonsoft.Json;
using CaltaRo.Services;

namespace CaltaRo.Models
{

    internal class Anmelden
    {
        public string f1 { get; set; } = "";
        public string f2 { get; set; } = "";
        public string f3 { get; set; } = "";
        public string f4 { get; set; } = "";
        public string f5 { get; set; } = "";
        public string f6 { get; set; } = "";
        public string f7 { get; set; } = Deklarationen.ModulGarraRio;
    }
}

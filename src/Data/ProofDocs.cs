/*
 * Holds one proof document image as a string.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace WelreRix.Data
{
    public class ProofDocs
    {
        public string image { get; set; }
    }
}

/*
 * Holds four required integer rules for a biller input: maximum and minimum length, and whether
 * the input is numeric or a mobile number.
 */
using System.ComponentModel.DataAnnotations;

namespace WelreRix.Data
{
    public class BillerValidation
    {
        [Required]
        public int maxLength { get; set; }
        [Required]
        public int minLength { get; set; }
        [Required]
        public int isNum { get; set; }
        [Required]
        public int isMobile { get; set; }
    }
}

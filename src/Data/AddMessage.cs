/*
 * Holds a title, message text and a date, which reads as DateTime.MinValue when left unset.
 */
using System;

namespace WelreRix.Data
{
    public class AddMessage
    {
        public string? title { get; set; }
        public string? message { get; set; }
        public DateTime date { get; set; }
    }
}

/*
 * Maps a notification row: a title, a message, a JSON list of NotificationReadData entries, a
 * submitted flag and four integer state flags. The id and timestamps are set by the database.
 */
using Innofactor.EfCoreJsonValueConverter;
using WelreRix.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Mobile
{
    [Table("notification")]
    public class Notification : ICloneable
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }

        [Column(TypeName = "varchar(128)")]
        public string? title { get; set; }

        [Column(TypeName = "varchar(512)")]
        public string? message { get; set; }

        /// <summary>
        /// The whole list is one JSON value. Adding an entry means saving the entire list again,
        /// and the item shape comes from NotificationReadData.
        /// </summary>
        [JsonField]
        [Column(TypeName = "json")]
        public List<NotificationReadData>? user_data { get; set; }

        /// <summary>
        /// is_submitted is a bool, while the other state flags are ints.
        /// </summary>
        public bool is_submitted { get; set; }
        public int locked { get; set; }
        public int edited { get; set; }
        public int disabled { get; set; }
        public int deleted { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public DateTime created_at { get; set; }

        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public DateTime updated_at { get; set; }

        /// <summary>
        /// Shallow copy: the clone shares the user_data list, so entries added through one appear
        /// in both.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}

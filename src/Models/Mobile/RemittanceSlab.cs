/*
 * Maps a remittance_slab row of three doubles, min_range, max_range and slab_fee, with a generated
 * Id.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelreRix.Models.Mobile
{
    [Table("remittance_slab")]
    public class RemittanceSlab
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        public Double min_range { get; set; }
        public Double max_range { get; set; }
        public Double slab_fee { get; set; }
    }
}

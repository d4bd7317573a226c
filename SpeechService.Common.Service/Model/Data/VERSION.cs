using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SpeechService.Common.Service.Model.Data
{
    /// <summary>
    /// The schema version of the database (table VERSION, one row).
    /// </summary>
    [Table("VERSION")]
    public class VERSION
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public string DbVersion { get; set; }
    }
}

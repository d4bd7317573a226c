using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SpeechService.Common.Service.Model.Data
{
    /// <summary>
    /// A named setting value, plain text or JSON (table SETTING).
    /// </summary>
    [Table("SETTING")]
    public class SETTING
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public string SettingName { get; set; }
        public string SettingValue { get; set; }
    }
}

/*
 * A column is stored as its enum type plus two flags that default to true; its display name and
 * geometry are looked up from that type and left out of JSON.
 */
using System.Text.Json.Serialization;
namespace Common
{
    public class ColumnDefinition(){
        public ColumnTyps columnTyps {get;set;}
        [JsonIgnore]
        public string Name { get => Lokalizacija.GetString(nameof(Column)+columnTyps.ToString()); }
        [JsonIgnore]
        public string ColumnGeometry { get => Lokalizacija.GetGeometry(columnTyps.ToString()); }
    }

    public class ColumnTyp : ColumnDefinition
    {
        public bool isChecked { get; set; } = true;
        public bool isEnabled { get; set; } = true;
        
        /// <summary>
        /// Only the lowercase backing properties are serialized; these virtual wrappers let
        /// subclasses change get and set behaviour.
        /// </summary>
        [JsonIgnore]
        public virtual bool IsChecked
        {
            get => isChecked;
            set => isChecked = value;
        }
        [JsonIgnore]
        public virtual bool IsEnabled
        {
            get => isEnabled;
            set => isEnabled = value;
        }
    }
}

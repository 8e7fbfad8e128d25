/*
 * Exposes a column's cell values and subtotals as bindable properties and tracks the announced or
 * directed row. Each row property formats the stored value, giving an empty string for an empty
 * cell. Each Najava-prefixed flag is true only for the row held in RowNajava while an announcement
 * or direction is active. PodesiNajavu_Dirigovanu sets the active flag that matches the column
 * type and notifies the flag for the given row. The subtotal getters add up the cells, or for a
 * Sume column return the totals set by PodesiSumeZaSumCol.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace Common
{
    public partial class Column : INotifyPropertyChanged
    {
        /// <summary>
        /// Decides which fill rule, end rule and sum source the logic partial applies.
        /// </summary>
        private ColumnTyps typ;
        public ColumnTyps Typ { get => typ; set => typ = value; }
        /// <summary>
        /// Display text for each row, recomputed from Values on every read. A view updates only
        /// when RefresujPodatke raises the matching property name.
        /// </summary>
        [JsonIgnore]
        public string Kecevi => getStringValue(RowTyps.kecevi);
        [JsonIgnore]
        public string Dvojke => getStringValue(RowTyps.dvojke);
        [JsonIgnore]
        public string Trojke => getStringValue(RowTyps.trojke);
        [JsonIgnore]
        public string Cetvorke => getStringValue(RowTyps.cetvorke);
        [JsonIgnore]
        public string Petice => getStringValue(RowTyps.petice);
        [JsonIgnore]
        public string Sestice => getStringValue(RowTyps.sestice);
        [JsonIgnore]
        public string Maksimun => getStringValue(RowTyps.maksimum);
        [JsonIgnore]
        public string Minimum => getStringValue(RowTyps.minimum);
        [JsonIgnore]
        public string Skala => getStringValue(RowTyps.skala);
        [JsonIgnore]
        public string Triling => getStringValue(RowTyps.triling);
        [JsonIgnore]
        public string Full => getStringValue(RowTyps.full);
        [JsonIgnore]
        public string Poker => getStringValue(RowTyps.poker);
        [JsonIgnore]
        public string Jamb => getStringValue(RowTyps.jamb);
        /// <summary>
        /// These read the raw flags, not IsNajavaAktivna or IsDirigovanaAktivna.
        /// PodesiNajavu_Dirigovanu sets only the flag that matches the column type.
        /// </summary>
        public bool NajavaKecevi => (isNajavaAktivna | isDirigovanaAktivna) && RowNajava == RowTyps.kecevi;
        [JsonIgnore]
        public bool NajavaDvojke => (isNajavaAktivna | isDirigovanaAktivna) && RowNajava == RowTyps.dvojke;
        [JsonIgnore]
        public bool NajavaTrojke => (isNajavaAktivna | isDirigovanaAktivna) && RowNajava == RowTyps.trojke;
        [JsonIgnore]
        public bool NajavaCetvorke => (isNajavaAktivna | isDirigovanaAktivna) && RowNajava == RowTyps.cetvorke;
        [JsonIgnore]
        public bool NajavaPetice => (isNajavaAktivna | isDirigovanaAktivna) && RowNajava == RowTyps.petice;
        [JsonIgnore]
        public bool NajavaSestice => (isNajavaAktivna | isDirigovanaAktivna) && RowNajava == RowTyps.sestice;
        [JsonIgnore]
        public bool NajavaMaksimun => (isNajavaAktivna | isDirigovanaAktivna) && RowNajava == RowTyps.maksimum;
        [JsonIgnore]
        public bool NajavaMinimum => (isNajavaAktivna | isDirigovanaAktivna) && RowNajava == RowTyps.minimum;
        [JsonIgnore]
        public bool NajavaSkala => (isNajavaAktivna | isDirigovanaAktivna) && RowNajava == RowTyps.skala;
        [JsonIgnore]
        public bool NajavaTriling => (isNajavaAktivna | isDirigovanaAktivna) && RowNajava == RowTyps.triling;
        [JsonIgnore]
        public bool NajavaFull => (isNajavaAktivna | isDirigovanaAktivna) && RowNajava == RowTyps.full;
        [JsonIgnore]
        public bool NajavaPoker => (isNajavaAktivna | isDirigovanaAktivna) && RowNajava == RowTyps.poker;
        [JsonIgnore]
        public bool NajavaJamb => (isNajavaAktivna | isDirigovanaAktivna) && RowNajava == RowTyps.jamb;


        /// <summary>
        /// Only Najava and Dirigovana columns respond; any other type returns before RowNajava
        /// changes. The notification is raised only for the row passed in.
        /// </summary>
        public void PodesiNajavu_Dirigovanu(bool statusNajave_Dirigovane, RowTyps row)
        {
            if (typ == ColumnTyps.Najava)
                isNajavaAktivna = statusNajave_Dirigovane;
            else if (typ == ColumnTyps.Dirigovana)
                isDirigovanaAktivna = statusNajave_Dirigovane;
            else
                return;
            // Set on both true and false calls, so after clearing, RowNajava still names the last
            // row passed in.
            rowNajava = row;
            switch (row)
            {
                case RowTyps.kecevi:
                    NotifyPropertyChanged("NajavaKecevi");
                    break;
                case RowTyps.dvojke:
                    NotifyPropertyChanged("NajavaDvojke");
                    break;
                case RowTyps.trojke:
                    NotifyPropertyChanged("NajavaTrojke");
                    break;
                case RowTyps.cetvorke:
                    NotifyPropertyChanged("NajavaCetvorke");
                    break;
                case RowTyps.petice:
                    NotifyPropertyChanged("NajavaPetice");
                    break;
                case RowTyps.sestice:
                    NotifyPropertyChanged("NajavaSestice");
                    break;
                case RowTyps.maksimum:
                    NotifyPropertyChanged("NajavaMaksimun");
                    break;
                case RowTyps.minimum:
                    NotifyPropertyChanged("NajavaMinimum");
                    break;
                case RowTyps.skala:
                    NotifyPropertyChanged("NajavaSkala");
                    break;
                case RowTyps.triling:
                    NotifyPropertyChanged("NajavaTriling");
                    break;
                case RowTyps.full:
                    NotifyPropertyChanged("NajavaFull");
                    break;
                case RowTyps.poker:
                    NotifyPropertyChanged("NajavaPoker");
                    break;
                case RowTyps.jamb:
                    NotifyPropertyChanged("NajavaJamb");
                    break;
            }
        }


        /// <summary>
        /// Public and without JsonIgnore, so System.Text.Json includes it by default. The two
        /// private flags below are not serialized by default.
        /// </summary>
        public RowTyps RowNajava { get => rowNajava; set => rowNajava = value; }
        private bool isNajavaAktivna;
        private bool isDirigovanaAktivna;

        /// <summary>
        /// Combines the flag with the column type, so it can be true only in a Najava column.
        /// PokusajIzvrsitiNajavu reads it to refuse a second announcement while one is active.
        /// </summary>
        [JsonIgnore]
        public bool IsNajavaAktivna => this.typ == ColumnTyps.Najava && this.isNajavaAktivna;
        [JsonIgnore]
        public bool IsDirigovanaAktivna => this.typ == ColumnTyps.Dirigovana && this.isDirigovanaAktivna;

        private RowTyps rowNajava;


        /// <summary>
        /// TryGetValue leaves value null for a missing key, so missing and null entries both
        /// display as empty text.
        /// </summary>
        private string getStringValue(RowTyps rowTyp)
        {
            int? value = null;
            Values.TryGetValue(rowTyp, out value);
            if (value != null)
                return value.Value.ToString();
            return string.Empty;
        }
        /// <summary>
        /// Empty or missing cells count as 0 in every sum.
        /// </summary>
        private int getIntValue(RowTyps rowTyp)
        {
            int? value = null;
            Values.TryGetValue(rowTyp, out value);
            if (value != null)
                return value.Value;
            return 0;
        }
        public string Prikaz(RowTyps rowTyp)
        {
            return getStringValue(rowTyp);
        }
        public bool JePrazno(RowTyps rowTyp)
        {
            return IsEmpty(rowTyp);
        }
        /// <summary>
        /// A cell holding 0, as a failed Maksimumi entry does, is not empty.
        /// </summary>
        private bool IsEmpty(RowTyps rowTyp)
        {
            int? value = null;
            Values.TryGetValue(rowTyp, out value);
            if (value != null)
                return false;
            return true;
        }

        /// <summary>
        /// Totals stored for a Sume column by PodesiSumeZaSumCol; the getters of every other column
        /// type ignore them.
        /// </summary>
        [JsonIgnore]
        public int sumaBrojeva_SumCol { get; set; }
        [JsonIgnore]
        public int sumaMaxMin_SumCol { get; set; }
        [JsonIgnore]
        public int sumaSkalaDoJamb_SumCol { get; set; }
        [JsonIgnore]
        public int sumaUkupno_SumCol { get; set; }

        /// <summary>
        /// Sum of the six number rows, plus a 30-point bonus when the sum reaches 60. For example,
        /// 3, 8, 12, 16, 20 and 24 add to 83, so the getter returns 113; a sum of 59 gets no bonus.
        /// </summary>
        [JsonIgnore]
        public int sumaBrojeva
        {
            get
            {
                int suma;
                if (this.typ != ColumnTyps.Sume)
                {
                    suma = getIntValue(RowTyps.kecevi) +
                     getIntValue(RowTyps.dvojke) +
                     getIntValue(RowTyps.trojke) +
                     getIntValue(RowTyps.cetvorke) +
                     getIntValue(RowTyps.petice) +
                     getIntValue(RowTyps.sestice);
                    if (suma >= 60)
                        suma += 30;
                }
                else
                {
                    suma = this.sumaBrojeva_SumCol;
                }
                return suma;

            }
        }
        /// <summary>
        /// Zero until both maksimum and minimum hold values above 0; after that it is (maksimum -
        /// minimum) times kecevi. For example, 28, 7 and 3 give 21 * 3 = 63. The result is negative
        /// when minimum exceeds maksimum.
        /// </summary>
        [JsonIgnore]
        public int sumaMaxMin
        {
            get
            {
                int suma = 0;
                if (this.typ != ColumnTyps.Sume)
                {
                    if (getIntValue(RowTyps.maksimum) > 0 && getIntValue(RowTyps.minimum) > 0)
                    {
                        suma = (getIntValue(RowTyps.maksimum) - getIntValue(RowTyps.minimum)) * getIntValue(RowTyps.kecevi);
                    }
                }
                else
                {
                    suma = this.sumaMaxMin_SumCol;
                }
                return suma;
            }
        }
        /// <summary>
        /// Plain sum of skala through jamb, with empty rows counted as 0 and no bonus.
        /// </summary>
        [JsonIgnore]
        public int sumaSkalaDoJamb
        {
            get
            {
                int sume;
                if (this.typ != ColumnTyps.Sume)
                {
                    sume = getIntValue(RowTyps.skala) +
                            getIntValue(RowTyps.triling) +
                            getIntValue(RowTyps.full) +
                            getIntValue(RowTyps.poker) +
                            getIntValue(RowTyps.jamb);
                }
                else
                {
                    sume = this.sumaSkalaDoJamb_SumCol;
                }
                return sume;
            }
        }
        /// <summary>
        /// Adds the three subtotals, so the number-row bonus is included; a Sume column returns its
        /// stored total instead.
        /// </summary>
        [JsonIgnore]
        public int sumaUkupno
        {
            get
            {
                int sume;
                if (this.typ != ColumnTyps.Sume)
                {
                    sume = this.sumaBrojeva +
                            this.sumaMaxMin +
                            this.sumaSkalaDoJamb;

                }
                else
                {
                    sume = this.sumaUkupno_SumCol;
                }
                return sume;
            }
        }


        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached. The name passed must match a property
        /// name for bindings to update.
        /// </summary>
        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}

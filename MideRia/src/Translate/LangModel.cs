/*
 * Describes one language choice: its name, code, category, variant and orientation, plus a
 * selectable flag that raises PropertyChanged. Sorting puts the languages in priorityLanguages
 * first, in list order. Ties are broken by code plus variant, ignoring case, and then by
 * Orientation. GetPriority supplies that rank, Compare wraps CompareTo with null handling so an
 * instance can act as an IComparer, and Clone makes a shallow copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace MideRia.Translate
{
    [DebuggerDisplay("{Name} {LanguageCode} {Variant}")]
    public class LangModel : IComparable, IComparer<LangModel>, INotifyPropertyChanged, ICloneable
    {
        public string Name { get; set; }
        public string LanguageCode { get; set; } = string.Empty;
        public string Category { get; set; }
        public string Variant { get; set; }

        bool isSelectable = true;
        public bool IsSelectable
        {
            get => isSelectable;
            // Notify fires only when the value actually changes, with the name "IsSelectable"
            // filled in by CallerMemberName.
            set { if (isSelectable != value) { isSelectable = value; Notify(); } }
        }

        public Orientation Orientation { get; set; }

        /// <summary>
        /// Computed on each read from LanguageCode, so changing the code changes the sort rank.
        /// </summary>
        public int Priority => GetPriority(LanguageCode);


        /// <summary>
        /// Null sorts before any model, and two nulls are equal.
        /// </summary>
        public int Compare(LangModel xModel, LangModel yModel)
        {
            if (xModel == null && yModel == null) return 0;
            else if (xModel == null) return -1;
            else if (yModel == null) return 1;
            else return xModel.CompareTo(yModel);
        }

        /// <summary>
        /// Any object that is not a LangModel, null included, compares as -1, so this model sorts
        /// before it.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is LangModel other))
                return -1;

            if (Priority == other.Priority)
            {
                // Joining the code and the variant makes "en"+"US" and "en"+"GB" order by variant
                // once their codes match.
                string thisCode = this.LanguageCode + this.Variant;
                string otherCode = other.LanguageCode + other.Variant;
                int compare = string.Compare(thisCode, otherCode, StringComparison.InvariantCultureIgnoreCase);
                if (compare == 0)
                {
                    return this.Orientation.CompareTo(other.Orientation);
                }
                else
                    return compare;
            }
            else if (this.Priority > other.Priority)
                return -1;
            else
                return 1;
        }

        /// <summary>
        /// Falls back to LanguageCode when Name is empty; for example Name "English" with Variant
        /// "US" shows as "English (US)".
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(Name))
                return LanguageCode;
            else if (string.IsNullOrEmpty(Variant))
                return Name;
            else
                return $"{Name} ({Variant})";
        }

        // Languages listed earlier get a higher priority
        static readonly List<string> priorityLanguages = new List<string>()
        {
            "en", "ja", "ko", "zh-TW", "zh-CN", "zh-HK", "fr", "de", "it", "es", "nl", "pt",
        };
        public static int GetPriority(string languageCode)
        {
            if (string.IsNullOrEmpty(languageCode))
                return 0;

            // IndexOf matches case-sensitively, so "zh-tw" is not found and gets priority 0, while
            // "zh-TW" gets 9.
            int index = priorityLanguages.IndexOf(languageCode);
            if (index < 0)
                return 0;
            // With 12 entries, "en" at index 0 gets 12 and "pt" at index 11 gets 1, so every
            // listed code ranks above 0.
            return priorityLanguages.Count - index;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void Notify([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public object Clone()
        {
            // The copy also carries the same PropertyChanged subscribers, because the event's
            // delegate field is copied along with the other fields.
            return this.MemberwiseClone();
        }
    }
}

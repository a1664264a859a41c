// Stand-in for I2 Localization's LocalizedString (I2.Loc): a serialised term that converts to its translation.
using System;

namespace I2.Loc
{
    [Serializable]
    public struct LocalizedString
    {
        public string mTerm;

        /// <summary>The term's translation in the current language.</summary>
        public static implicit operator string(LocalizedString s)
        {
            return s.ToString();
        }

        /// <summary>A LocalizedString whose term is the given string.</summary>
        public static implicit operator LocalizedString(string term)
        {
            return new LocalizedString { mTerm = term };
        }

        public override string ToString()
        {
            return LocalizationManager.GetTranslation(mTerm);
        }
    }
}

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

        public override string ToString()
        {
            return LocalizationManager.GetTranslation(mTerm);
        }
    }
}

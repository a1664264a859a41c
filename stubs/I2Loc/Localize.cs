// Stand-in for I2 Localization's Localize component (I2.Loc): shows its term's translation in the
// Text or TMP_Text beside it, and again whenever the language is set.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        public string mTerm;

        private void OnEnable()
        {
            LocalizationManager.OnLocalizeEvent += OnLocalize;
            OnLocalize();
        }

        private void OnDisable()
        {
            LocalizationManager.OnLocalizeEvent -= OnLocalize;
        }

        public void OnLocalize()
        {
            string text = LocalizationManager.GetTranslation(mTerm);
            if (GetComponent<Text>() is Text label)
            {
                label.text = text;
            }
            else if (GetComponent<TMP_Text>() is TMP_Text tmp)
            {
                tmp.text = text;
            }
        }
    }
}

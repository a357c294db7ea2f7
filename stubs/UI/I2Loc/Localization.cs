// Stand-in for I2 Localization (I2.Loc): terms looked up in a small table shipped with the code (Resources/I2Languages.json), falling back to the term;
// the chosen language is remembered in PlayerPrefs ("I2 Language") and taken from there at the first read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    public interface ILocalizationParamsManager
    {
        string GetParameterValue(string Param);
    }

    public static class LocalizationManager
    {
        private const string DefaultLanguage = "English";
        private const string LanguageKey = "I2 Language";
        private static Dictionary<string, Dictionary<string, string>> s_table;
        private static string s_currentLanguage;

        public static readonly List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

        /// <summary>Raised after the language changed and every Localize was refreshed.</summary>
        public static event Action OnLocalizeEvent;

        static LocalizationManager()
        {
            EngineLoop.Resetting += () =>
            {
                s_currentLanguage = null;
                ParamManagers.Clear();
                OnLocalizeEvent = null;
            };
        }

        /// <summary>The language by name ("English", "German"...); setting another one remembers it and re-localizes every text.
        /// A language the table lacks is accepted too: its texts fall back to the terms. First read: the remembered one if the table has it.</summary>
        public static string CurrentLanguage
        {
            get
            {
                if (s_currentLanguage == null)
                {
                    string saved = PlayerPrefs.GetString(LanguageKey);
                    s_currentLanguage = Table.ContainsKey(saved) ? saved : DefaultLanguage;
                }
                return s_currentLanguage;
            }
            set
            {
                if (string.IsNullOrEmpty(value) || value == CurrentLanguage)
                {
                    return;
                }
                s_currentLanguage = value;
                PlayerPrefs.SetString(LanguageKey, value);
                LocalizeAll(true);
            }
        }

        private static Dictionary<string, Dictionary<string, string>> Table
        {
            get
            {
                if (s_table == null)
                {
                    string path = Path.Combine(AppContext.BaseDirectory, "Resources", "I2Languages.json");
                    s_table = File.Exists(path)
                        ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path))
                        : new Dictionary<string, Dictionary<string, string>>();
                }
                return s_table;
            }
        }

        /// <summary>The term's text in the current language, else the term itself.</summary>
        public static string GetTranslation(string Term)
        {
            Dictionary<string, string> terms;
            string text;
            if (Term != null && Table.TryGetValue(CurrentLanguage, out terms) && terms.TryGetValue(Term, out text))
            {
                return text;
            }
            return Term;
        }

        /// <summary>Replaces each {[NAME]} with the value of the local parameter managers on root, else the global ones.</summary>
        public static string ApplyLocalizationParams(string translation, GameObject root)
        {
            if (string.IsNullOrEmpty(translation) || !translation.Contains("{["))
            {
                return translation;
            }
            var managers = new List<ILocalizationParamsManager>();
            if (root != null)
            {
                managers.AddRange(root.GetComponents<LocalizationParamsManager>());
            }
            managers.AddRange(ParamManagers);
            return Regex.Replace(translation, @"\{\[(.*?)\]\}", match =>
            {
                foreach (ILocalizationParamsManager manager in managers)
                {
                    string value = manager.GetParameterValue(match.Groups[1].Value);
                    if (value != null)
                    {
                        return value;
                    }
                }
                return match.Value;
            });
        }

        public static void LocalizeAll(bool Force = false)
        {
            foreach (Localize localize in UnityEngine.Object.FindObjectsOfType<Localize>())
            {
                localize.OnLocalize(Force);
            }
            OnLocalizeEvent?.Invoke();
        }
    }

    /// <summary>Puts the translation of its term into the text component on the same object.</summary>
    public class Localize : MonoBehaviour
    {
        /// <summary>The translation being applied, while OnModifyLocalization handlers run (they may rewrite it).</summary>
        public static string CallBackTerm;

        private string m_term;

        public string Term
        {
            get { return m_term; }
            set { SetTerm(value); }
        }

        /// <summary>Sets the term and shows its translation; a null or empty term empties the text.</summary>
        public void SetTerm(string primary)
        {
            m_term = primary;
            if (string.IsNullOrEmpty(primary))
            {
                SetText(string.Empty);
                return;
            }
            OnLocalize(true);
        }

        private void OnEnable()
        {
            OnLocalize();
        }

        public void OnLocalize(bool Force = false)
        {
            if (string.IsNullOrEmpty(m_term) || (!Force && !isActiveAndEnabled))
            {
                return;
            }
            string translation = LocalizationManager.GetTranslation(m_term);
            translation = LocalizationManager.ApplyLocalizationParams(translation, gameObject);
            CallBackTerm = translation;
            gameObject.SendMessage("OnModifyLocalization", SendMessageOptions.DontRequireReceiver);
            translation = CallBackTerm;
            CallBackTerm = null;
            SetText(translation);
        }

        private void SetText(string text)
        {
            TMP_Text tmp = GetComponent<TMP_Text>();
            if (tmp != null)
            {
                tmp.text = text;
                return;
            }
            UnityEngine.UI.Text uiText = GetComponent<UnityEngine.UI.Text>();
            if (uiText != null)
            {
                uiText.text = text;
                return;
            }
            TextMesh textMesh = GetComponent<TextMesh>();
            if (textMesh != null)
            {
                textMesh.text = text;
            }
        }
    }

    /// <summary>Local parameter values for the Localize components on the same object.</summary>
    public class LocalizationParamsManager : MonoBehaviour, ILocalizationParamsManager
    {
        private readonly Dictionary<string, string> m_params = new Dictionary<string, string>();

        public string GetParameterValue(string Param)
        {
            string value;
            return m_params.TryGetValue(Param, out value) ? value : null;
        }

        public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
        {
            m_params[ParamName] = ParamValue;
            if (localize)
            {
                foreach (Localize target in GetComponents<Localize>())
                {
                    target.OnLocalize(true);
                }
            }
        }
    }
}

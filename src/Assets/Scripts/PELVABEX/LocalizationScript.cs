/*
 * Replaces a UI Text's content with its translation when the object wakes, shrinking the font for
 * English. It also offers a static lookup that caches each key's result. Lookups for languages
 * other than Chinese query the data center's Language table, using the stored language code as the
 * column name.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PELVABEX
{
    public class Localization : MonoBehaviour
    {
        public int fontSizeForEN = -1; //按比例调整字体，该数当作设计大小

        private bool alreadyResetFontSize = false;

        static Dictionary<string, string> dictCache = new Dictionary<string, string>();

        void Awake()
        {
            UnityEngine.UI.Text text = transform.GetComponent<UnityEngine.UI.Text>();
            if(null != text)
            {
                if (!alreadyResetFontSize && AppConfig.LANGUAGE_EN == PlayerPrefs.GetString(AppConfig.LANGUAGE))
                {
                    alreadyResetFontSize = true;
                    // Uses fontSizeForEN when it is above zero, otherwise 80% of the designed
                    // size, e.g. 30 becomes 24.
                    text.fontSize =  (fontSizeForEN > 0) ? fontSizeForEN : (int)(text.fontSize * 0.8f);
                }

                // The text's existing content is used as the lookup key.
                text.text = value(text.text);
            }
        }

        public static void cleanup()
        {
            if (null != dictCache)
            {
                dictCache.Clear();
            }        
        }

        public static string value(string key)
        {
            if (string.IsNullOrEmpty(key))
                return "";

            //local cache
            if (dictCache.ContainsKey(key))
            {
                return dictCache[key];
            }

            string found = "";
            //data cache
            string languageKey = PlayerPrefs.GetString(AppConfig.LANGUAGE);
            if (!string.IsNullOrEmpty(languageKey) && AppConfig.LANGUAGE_CN != languageKey)
            {
                string sqlStr = string.Format("select {0} from Language where key = '{1}'", languageKey, key.Replace("'", "''"));
                // found changes only if this callback has run by the time the code below reads it;
                // an empty result leaves it empty.
                Director.Instance.Center.databaseSearch(sqlStr, (Dictionary<string, object> result) =>
                {
                    if (result.Count <= 0)
                    {
                        return;
                    }
 
                    found = result[languageKey].ToString();
                });
            }

            //warning hint
            if (string.IsNullOrEmpty(found))
            {
                // A key with no translation, or any key when the language is Chinese or unset, is
                // shown as itself.
                found = key;
            }

            dictCache[key] = found;
            return found;
        }
    }
}

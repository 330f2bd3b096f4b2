// 负责加载和管理翻译文本

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Mafi;
using Mafi.Localization;

namespace EVVANOR.StorageMOD
{
    /// <summary>
    /// MOD翻译管理器
    /// </summary>
    internal static class ModTranslation
    {
        /// <summary>
        /// Keyed by English text; filled by Initialize and read by every lookup.
        /// </summary>
        private static readonly Dictionary<string, string> s_translations = new Dictionary<string, string>();
        private static bool s_initialized = false;

        /// <summary>
        /// 从MOD目录加载翻译文件
        /// </summary>
        public static void Initialize(string modRootPath)
        {
            if (s_initialized) return;
            // The flag is set before loading, so a failed or missing file is not retried by later
            // calls and lookups keep returning the English text.
            s_initialized = true;

            try
            {
                var langInfo = LocalizationManager.CurrentLangInfo;
                string cultureCode = langInfo.CultureInfoId;
                // Takes the first two letters of the culture id: zh-CN gives zh and loads
                // translations/zh.json, while ids shorter than two letters use en.
                string langCode = cultureCode.Length >= 2 ? cultureCode.Substring(0, 2) : "en";

                string translationsDir = Path.Combine(modRootPath, "translations");
                string translationFile = Path.Combine(translationsDir, $"{langCode}.json");

                // If current language file doesn't exist, fall back to English
                if (!File.Exists(translationFile))
                {
                    translationFile = Path.Combine(translationsDir, "en.json");
                }

                if (File.Exists(translationFile))
                {
                    // Cleared before the new entries are added.
                    s_translations.Clear();
                    string content = File.ReadAllText(translationFile);
                    s_translations.AddRange(ParseJson(content));
                    Log.Info($"[EVVANORStorageMOD] Loaded translations from: {translationFile}");
                }
                else
                {
                    Log.Warning($"[EVVANORStorageMOD] Translation file not found: {translationFile}");
                }
            }
            catch (Exception ex)
            {
                Log.Warning($"[EVVANORStorageMOD] Failed to load translations: {ex.Message}");
            }
        }

        /// <summary>
        /// 获取翻译文本，未找到返回原文
        /// </summary>
        public static string Get(string englishText)
        {
            // Missing keys return the input unchanged, so untranslated text still displays in
            // English.
            return s_translations.TryGetValue(englishText, out string translated) ? translated : englishText;
        }

        /// <summary>
        /// 获取格式化翻译文本
        /// </summary>
        public static string GetFmt(string template, params object[] args)
        {
            string translated = Get(template);
            try
            {
                // If the translated pattern does not fit these arguments, the English template is
                // formatted instead; an error from that second attempt is not caught.
                return string.Format(translated, args);
            }
            catch
            {
                return string.Format(template, args);
            }
        }

        /// <summary>
        /// 获取翻译后的 LocStrFormatted (用于 StringProto)
        /// </summary>
        public static LocStrFormatted Loc(string text)
        {
            string translated = Get(text);
            return new LocStrFormatted(translated);
        }

        /// <summary>
        /// 获取格式化的翻译后的 LocStrFormatted
        /// </summary>
        public static LocStrFormatted LocFmt(string template, params object[] args)
        {
            string translated = GetFmt(template, args);
            return new LocStrFormatted(translated);
        }

        /// <summary>
        /// 快捷方法: 获取翻译 (别名)
        /// </summary>
        public static string Tr(string key) => Get(key);

        /// <summary>
        /// 解析JSON字符串 (简单实现)
        /// </summary>
        private static Dictionary<string, string> ParseJson(string json)
        {
            var result = new Dictionary<string, string>();
            // Matches every quoted key followed by a colon and a quoted value anywhere in the
            // text, ignoring nesting. Entries whose value is not a string are skipped, and a
            // repeated key keeps its last value.
            var matches = Regex.Matches(json, @"""((?:[^""\\]|\\.)*)""\s*:\s*""((?:[^""\\]|\\.)*)""");
            foreach (Match match in matches)
            {
                string key = Unescape(match.Groups[1].Value);
                string value = Unescape(match.Groups[2].Value);
                result[key] = value;
            }
            return result;
        }

        private static string Unescape(string s)
        {
            // Escapes are replaced in one pass, so an escaped backslash never joins the next
            // letter; other JSON escapes such as unicode sequences are left as written.
            return Regex.Replace(s, @"\\([""\\nt])", m => m.Groups[1].Value switch { "n" => "\n", "t" => "\t", var escaped => escaped });
        }

        /// <summary>
        /// Overwrites on duplicate keys instead of throwing as Dictionary.Add would.
        /// </summary>
        private static void AddRange(this Dictionary<string, string> dict, Dictionary<string, string> other)
        {
            foreach (var kvp in other) dict[kvp.Key] = kvp.Value;
        }
    }
}

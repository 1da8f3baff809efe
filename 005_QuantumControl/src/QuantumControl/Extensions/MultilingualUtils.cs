/*
 * Builds the list of text replacements for one language by reading key/value pairs from
 * Languages/Languages.{code}.json under the application base directory. It then appends
 * font-family substitutions taken from a fixed in-code table and filtered to the same language
 * code. GetDynamicTextMap does the combining and calls DynamicTextMetas for the table. Entries
 * from the file always come first in the result, followed by the font entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using QESUI;

namespace QuantumControl.Extensions
{
    public class MultilingualUtils
    {
        /// <summary>
        /// Deserialization target for one JSON entry. By default System.Text.Json matches the
        /// property names "Key" and "Value" case-sensitively. Because both properties are required,
        /// an entry that lacks either one makes deserialization throw.
        /// </summary>
        private class KeyValue
        {
            public required string Key { get; set; }
            public required string Value { get; set; }
        }

        /// <summary>
        /// One font substitution: Key is the family name used in the UI, and Value is the family to
        /// use in its place for LanguageCode.
        /// </summary>
        public class FontMeta
        {
            public string LanguageCode { get; set; }
            public string Key { get; set; }
            public string Value { get; set; }
            public FontMeta(string languageCode, string key, string value)
            {
                Key = key;
                Value = value;
                LanguageCode = languageCode;
            }
        }

        /// <summary>
        /// Returns a fresh list of 24 entries, four weights for each of six language codes. For
        /// "en" each name maps to itself, and the other languages map the Bai Jamjuree weights to
        /// the matching weight of another family.
        /// </summary>
        public static List<FontMeta> DynamicTextMetas()
        {
            const int kDynamicTextMetaCount = 24;
            List<FontMeta> result = new List<FontMeta>(kDynamicTextMetaCount);
            // SetCount makes Count 24 with every slot null so the span can write each index
            // directly. Every index from 0 to 23 must be assigned below, because the FindAll
            // lambda in GetDynamicTextMap reads LanguageCode on each entry.
            System.Runtime.InteropServices.CollectionsMarshal.SetCount(result, kDynamicTextMetaCount);
            Span<FontMeta> metas = System.Runtime.InteropServices.CollectionsMarshal.AsSpan(result);
            metas[0] = new FontMeta("en", "Bai Jamjuree", "Bai Jamjuree");
            metas[1] = new FontMeta("en", "Bai Jamjuree Light", "Bai Jamjuree Light");
            metas[2] = new FontMeta("en", "Bai Jamjuree Bold", "Bai Jamjuree Bold");
            metas[3] = new FontMeta("en", "Bai Jamjuree SemiBold", "Bai Jamjuree SemiBold");
            metas[4] = new FontMeta("zh-Hans", "Bai Jamjuree", "Noto Sans SC");
            metas[5] = new FontMeta("zh-Hans", "Bai Jamjuree Light", "Noto Sans SC Light");
            metas[6] = new FontMeta("zh-Hans", "Bai Jamjuree Bold", "Noto Sans SC Bold");
            metas[7] = new FontMeta("zh-Hans", "Bai Jamjuree SemiBold", "Noto Sans SC SemiBold");
            metas[8] = new FontMeta("zh-Hant", "Bai Jamjuree", "Noto Sans TC");
            metas[9] = new FontMeta("zh-Hant", "Bai Jamjuree Light", "Noto Sans TC Light");
            metas[10] = new FontMeta("zh-Hant", "Bai Jamjuree Bold", "Noto Sans TC Bold");
            metas[11] = new FontMeta("zh-Hant", "Bai Jamjuree SemiBold", "Noto Sans TC SemiBold");
            metas[12] = new FontMeta("ko", "Bai Jamjuree", "Noto Sans KR");
            metas[13] = new FontMeta("ko", "Bai Jamjuree Light", "Noto Sans KR Light");
            metas[14] = new FontMeta("ko", "Bai Jamjuree Bold", "Noto Sans KR Bold");
            metas[15] = new FontMeta("ko", "Bai Jamjuree SemiBold", "Noto Sans KR SemiBold");
            metas[16] = new FontMeta("ja", "Bai Jamjuree", "Noto Sans JP");
            metas[17] = new FontMeta("ja", "Bai Jamjuree Light", "Noto Sans JP Light");
            metas[18] = new FontMeta("ja", "Bai Jamjuree Bold", "Noto Sans JP Bold");
            metas[19] = new FontMeta("ja", "Bai Jamjuree SemiBold", "Noto Sans JP SemiBold");
            metas[20] = new FontMeta("ru", "Bai Jamjuree", "Open Sans");
            metas[21] = new FontMeta("ru", "Bai Jamjuree Light", "Open Sans Light");
            metas[22] = new FontMeta("ru", "Bai Jamjuree Bold", "Open Sans Bold");
            metas[23] = new FontMeta("ru", "Bai Jamjuree SemiBold", "Open Sans SemiBold");
            return result;
        }

        /// <summary>
        /// Example: "ja" returns every pair from Languages.ja.json followed by four pairs, such as
        /// Bai Jamjuree to Noto Sans JP. A code with no table entries, such as "fr", gets only its
        /// file's pairs. File.ReadAllText throws if the file does not exist, and invalid JSON
        /// throws from Deserialize.
        /// </summary>
        public static List<DYNAMIC_TEXT_MAP_ITEM> GetDynamicTextMap(string languageCode)
        {
            var result = new List<DYNAMIC_TEXT_MAP_ITEM>();
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine("Languages", $"Languages.{languageCode}.json"));
            string? jsonStr = File.ReadAllText(filePath);
            // Deserialize returns null when the file holds the JSON literal null, in which case
            // only font entries are added.
            var list = JsonSerializer.Deserialize<List<KeyValue>>(jsonStr);
            if (list != null)
            {
                for (int i = 0; i < list.Count; ++i)
                {
                    result.Add(new DYNAMIC_TEXT_MAP_ITEM()
                    {
                        Key = list[i].Key,
                        Value = list[i].Value
                    });
                }
            }
            // String equality here is exact and case-sensitive, so "zh-hans" would match nothing
            // in the table.
            List<FontMeta> fontMetas = DynamicTextMetas().FindAll((FontMeta fontMeta) =>
            {
                return fontMeta.LanguageCode == languageCode;
            });
            for (int i = 0; i < fontMetas.Count; ++i)
            {
                result.Add(new DYNAMIC_TEXT_MAP_ITEM()
                {
                    Key = fontMetas[i].Key,
                    Value = fontMetas[i].Value
                });
            }

            return result;
        }
    }
}

using System;
using System.Text;
using System.Text.Json;

namespace Ed.Common {
    public static class JsInterop {
        // Tuples travel as {Item1, Item2, ...}, records as plain objects with their field names.
        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions {
            IncludeFields = true,
            PropertyNameCaseInsensitive = true
        };

        public static T JsonToObj<T>(string json) {
            return JsonSerializer.Deserialize<T>(json, JsonOptions);
        }

        public static string ObjToJson(object obj) {
            return JsonSerializer.Serialize(obj, JsonOptions);
        }

        // The page sends text that may hold any character as "b64:" + base64 of its UTF-8 bytes.
        const string base64Prefix = "b64:";

        public static string Base642StrIfEncoded(string s) {
            if (s == null || !s.StartsWith(base64Prefix, StringComparison.Ordinal)) {
                return s;
            }
            return Encoding.UTF8.GetString(Convert.FromBase64String(s.Substring(base64Prefix.Length)));
        }
    }
}

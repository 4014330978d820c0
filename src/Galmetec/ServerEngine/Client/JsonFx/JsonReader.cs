/*
 * Parses the text into a System.Text.Json JsonDocument, then walks it recursively and turns each
 * element into the requested .NET type. Read dispatches on the element's kind to ReadString,
 * ReadNumber, ReadArray or ReadObject, and ReadObject fills members listed by JsonMembers. A
 * target of type object goes to ReadNatural instead, which builds Dictionary<string, object>,
 * object[], int, long, double, bool or string values. Every failure reaches the caller as a
 * JsonDeserializationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Galmetec.ServerEngine.Client.JsonFx
{
    /// <summary>
    /// Reads JSON text into the requested type, filling the JsonMembers of objects by name (case
    /// is ignored when no member matches exactly) and skipping names the type lacks. Asked for a
    /// list type when the text is an array, Deserialize returns an array of the list's element type;
    /// members typed as lists get lists.
    /// </summary>
    public class JsonReader
    {
        /// <summary>
        /// Matches "/Date(ms)/", also with backslashes before the slashes and with an optional sign
        /// and four digit offset. Only the milliseconds group is used; the offset is captured but
        /// never read.
        /// </summary>
        private static readonly Regex DatePattern = new Regex(@"^\\?/Date\((-?\d+)([+-]\d{4})?\)\\?/$");
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly string input;

        public JsonReader(string input)
        {
            this.input = input;
        }

        public object Deserialize(Type type)
        {
            JsonDocument document;
            try
            {
                // A null input is parsed as an empty string, which JsonDocument rejects, so null
                // also ends in "Not JSON". Trailing commas are allowed, so "[1,2,]" reads as two
                // items.
                document = JsonDocument.Parse(input ?? string.Empty, new JsonDocumentOptions { AllowTrailingCommas = true });
            }
            catch (JsonException e)
            {
                throw new JsonDeserializationException("Not JSON: " + e.Message, e);
            }

            // JsonElements are only valid while the document is alive. Every value is fully
            // converted to .NET objects before the document is disposed.
            using (document)
            {
                try
                {
                    JsonElement root = document.RootElement;
                    Type elementType = ElementTypeOf(type);
                    // When the text is an array and a non-array list type is asked for, the result
                    // is an array of the element type. For example, List<int> with "[1,2]" gives
                    // an int[] holding 1 and 2. Dictionaries are enumerable too, so they are
                    // excluded here and go to ReadObject instead.
                    if (root.ValueKind == JsonValueKind.Array && !type.IsArray && elementType != null && !typeof(IDictionary).IsAssignableFrom(type))
                    {
                        return ReadArray(elementType.MakeArrayType(), root);
                    }
                    return Read(type, root);
                }
                catch (JsonDeserializationException)
                {
                    // The reader's own exceptions pass through as they are. Any other failure,
                    // such as a format, overflow or cast error or a missing constructor, is
                    // wrapped with the name of the requested type.
                    throw;
                }
                catch (Exception e)
                {
                    throw new JsonDeserializationException("Cannot read " + type.Name + ": " + e.Message, e);
                }
            }
        }

        private static object Read(Type type, JsonElement element)
        {
            if (element.ValueKind == JsonValueKind.Null || element.ValueKind == JsonValueKind.Undefined)
            {
                // JSON null read into a non-nullable value type gives that type's default, for
                // example 0 for int. Nullable and reference types get null.
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }

            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                // Nullable<T> is unwrapped so that int? converts the same way as int.
                type = underlying;
            }

            if (type == typeof(object))
            {
                return ReadNatural(element);
            }

            switch (element.ValueKind)
            {
                case JsonValueKind.String:
                    return ReadString(type, element.GetString());
                case JsonValueKind.Number:
                    return ReadNumber(type, element.GetRawText());
                case JsonValueKind.True:
                case JsonValueKind.False:
                    bool flag = element.ValueKind == JsonValueKind.True;
                    // Into a string, a boolean becomes "true" or "false". Other types go through
                    // Convert.ChangeType, so true read into an int gives 1.
                    return type == typeof(string) ? (object)(flag ? "true" : "false") : Convert.ChangeType(flag, type, CultureInfo.InvariantCulture);
                case JsonValueKind.Array:
                    return ReadArray(type, element);
                default:
                    // Null and Undefined were handled above, so only Object reaches this branch.
                    return ReadObject(type, element);
            }
        }

        private static object ReadString(Type type, string text)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type.IsEnum)
            {
                // Enum names are matched without regard to case. Enum.Parse also accepts numeric
                // text and comma-separated names.
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(DateTime))
            {
                Match match = DatePattern.Match(text);
                if (match.Success)
                {
                    // Milliseconds are counted from the Unix epoch and the result has Utc kind.
                    // For example, "/Date(-86400000)/" gives the day before the epoch.
                    return Epoch.AddMilliseconds(long.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture));
                }
                // Any other text goes to DateTime.Parse with RoundtripKind: a trailing "Z" gives
                // Utc kind, and text with no zone gives Unspecified.
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static object ReadNumber(Type type, string text)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type.IsEnum)
            {
                // An enum is read from its integral value. A fractional number fails long.Parse,
                // and Deserialize wraps that failure.
                return Enum.ToObject(type, long.Parse(text, CultureInfo.InvariantCulture));
            }
            if (type == typeof(bool))
            {
                // Any nonzero number reads as true.
                return double.Parse(text, CultureInfo.InvariantCulture) != 0;
            }
            if (type == typeof(DateTime))
            {
                // A number read into a DateTime is taken as milliseconds since the epoch, and
                // fractions are kept.
                return Epoch.AddMilliseconds(double.Parse(text, CultureInfo.InvariantCulture));
            }
            // The raw literal is converted directly, so "2.5" into a decimal stays exactly 2.5. If
            // that fails, the fallback goes through double, which rounds half to even: 2.5 into an
            // int gives 2, 3.5 gives 4, and "1e3" gives 1000.
            try
            {
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                // A fraction read into an integral type is rounded.
                return Convert.ChangeType(double.Parse(text, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
            }
        }

        private static object ReadArray(Type type, JsonElement element)
        {
            // Arrays use their own element type, other types use the T of IEnumerable<T>, and
            // anything else uses object.
            Type elementType = type.IsArray ? type.GetElementType() : ElementTypeOf(type) ?? typeof(object);
            // Items are first collected in a typed List<T> because the final count is not known
            // until the loop ends.
            IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (JsonElement item in element.EnumerateArray())
            {
                items.Add(Read(elementType, item));
            }

            if (type.IsArray)
            {
                Array array = Array.CreateInstance(elementType, items.Count);
                items.CopyTo(array, 0);
                return array;
            }
            // Any request that is not an array gets a List<elementType>, whatever list type was
            // named.
            return items;
        }

        private static object ReadObject(Type type, JsonElement element)
        {
            Type dictionaryType = DictionaryTypeOf(type);
            if (dictionaryType != null)
            {
                Type[] arguments = dictionaryType.GetGenericArguments();
                // Passing true lets the dictionary's parameterless constructor be non-public.
                IDictionary dictionary = (IDictionary)Activator.CreateInstance(type, true);
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    // Property names are keys, converted through ReadString, so enum and numeric
                    // keys parse from their text. When a name repeats, the indexer keeps the later
                    // value.
                    dictionary[ReadString(arguments[0], property.Name)] = Read(arguments[1], property.Value);
                }
                return dictionary;
            }

            // The type needs a parameterless constructor, of any access. Members missing from the
            // JSON keep the values the constructor gave them, such as CharacterRotation's empty
            // list.
            object target = Activator.CreateInstance(type, true);
            MemberInfo[] members = JsonMembers.Of(type);
            foreach (JsonProperty property in element.EnumerateObject())
            {
                // An exact name match wins first. Only without one is case ignored, so "userName"
                // fills UserName only if no member is named exactly "userName". Names with no
                // match are skipped.
                MemberInfo member = Find(members, property.Name, StringComparison.Ordinal) ?? Find(members, property.Name, StringComparison.OrdinalIgnoreCase);
                if (member != null)
                {
                    JsonMembers.SetValue(member, target, Read(JsonMembers.TypeOf(member), property.Value));
                }
            }
            return target;
        }

        private static object ReadNatural(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        dictionary[property.Name] = ReadNatural(property.Value);
                    }
                    return dictionary;
                case JsonValueKind.Array:
                    List<object> items = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        items.Add(ReadNatural(item));
                    }
                    // Arrays become object[], not List<object>.
                    return items.ToArray();
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    int intValue;
                    long longValue;
                    // A number takes the smallest type that holds it: 5 gives an int, 3000000000
                    // gives a long, and 1.5 gives a double.
                    if (element.TryGetInt32(out intValue))
                    {
                        return intValue;
                    }
                    if (element.TryGetInt64(out longValue))
                    {
                        return longValue;
                    }
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    // Null and Undefined both give null.
                    return null;
            }
        }

        private static MemberInfo Find(MemberInfo[] members, string name, StringComparison comparison)
        {
            foreach (MemberInfo member in members)
            {
                if (string.Equals(member.Name, name, comparison))
                {
                    return member;
                }
            }
            return null;
        }

        private static Type ElementTypeOf(Type type)
        {
            if (type == typeof(string))
            {
                return null;
            }
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            foreach (Type candidate in Interfaces(type))
            {
                if (candidate.IsGenericType && candidate.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                {
                    return candidate.GetGenericArguments()[0];
                }
            }
            // A type that is only non-generically enumerable gets object as its element type. A
            // type that is not enumerable at all gets null.
            return typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(string) ? typeof(object) : null;
        }

        private static Type DictionaryTypeOf(Type type)
        {
            foreach (Type candidate in Interfaces(type))
            {
                if (candidate.IsGenericType && candidate.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                {
                    return candidate;
                }
            }
            return null;
        }

        private static IEnumerable<Type> Interfaces(Type type)
        {
            // GetInterfaces does not list the type itself, so a member typed as IEnumerable<T> or
            // IDictionary<K,V> is yielded first; otherwise it would never be recognised.
            if (type.IsInterface)
            {
                yield return type;
            }
            foreach (Type candidate in type.GetInterfaces())
            {
                yield return candidate;
            }
        }
    }
}

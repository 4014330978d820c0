/*
 * Appends JSON to the caller's StringBuilder. Write(object) dispatches on the value's runtime type
 * and calls itself for dictionary entries, collection items and object members. The order of its
 * tests matters: string comes before IEnumerable because strings are enumerable, and IDictionary
 * comes before IEnumerable because dictionaries are enumerable too. Serialize is a shortcut that
 * uses default settings, and the output is always compact.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Galmetec.ServerEngine.Client.JsonFx
{
    /// <summary>
    /// Writes an object graph as JSON: objects (anonymous ones too) by their JsonMembers,
    /// dictionaries as objects, other collections as arrays, enums by name and dates through the
    /// settings' DateTimeSerializer.
    /// </summary>
    public class JsonWriter
    {
        private readonly StringBuilder output;
        private readonly JsonWriterSettings settings;

        public JsonWriter(StringBuilder output)
            : this(output, new JsonWriterSettings())
        {
        }

        public JsonWriter(StringBuilder output, JsonWriterSettings settings)
        {
            this.output = output;
            // A null settings argument is replaced by defaults, so settings is never null when
            // WriteDate reads it.
            this.settings = settings ?? new JsonWriterSettings();
        }

        public static string Serialize(object value)
        {
            StringBuilder sb = new StringBuilder();
            new JsonWriter(sb).Write(value);
            return sb.ToString();
        }

        /// <summary>
        /// Writes a string value. An escaped slash already in the text ("\/", as in "\/Date(ms)\/")
        /// is kept, so the JSON reads back as "/Date(ms)/"; other characters are escaped as JSON
        /// requires.
        /// </summary>
        public void Write(string value)
        {
            if (value == null)
            {
                output.Append("null");
                return;
            }

            output.Append('"');
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                switch (c)
                {
                    case '"':
                        output.Append("\\\"");
                        break;
                    case '\\':
                        // The two characters backslash and slash are written as "\/", which a JSON
                        // reader turns back into "/". A backslash with anything else after it is
                        // doubled.
                        if (i + 1 < value.Length && value[i + 1] == '/')
                        {
                            output.Append("\\/");
                            i++;
                        }
                        else
                        {
                            output.Append("\\\\");
                        }
                        break;
                    case '\b':
                        output.Append("\\b");
                        break;
                    case '\f':
                        output.Append("\\f");
                        break;
                    case '\n':
                        output.Append("\\n");
                        break;
                    case '\r':
                        output.Append("\\r");
                        break;
                    case '\t':
                        output.Append("\\t");
                        break;
                    default:
                        if (c < ' ')
                        {
                            output.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            output.Append(c);
                        }
                        break;
                }
            }
            output.Append('"');
        }

        public void Write(object value)
        {
            if (value == null)
            {
                output.Append("null");
            }
            else if (value is string)
            {
                Write((string)value);
            }
            else if (value is bool)
            {
                output.Append((bool)value ? "true" : "false");
            }
            else if (value is Enum)
            {
                // Enums are written by name, so a flags combination gives "A, B" and an undefined
                // value gives its number inside quotes. JsonReader's Enum.Parse accepts both
                // forms.
                Write(value.ToString());
            }
            else if (value is DateTime)
            {
                WriteDate((DateTime)value);
            }
            else if (value is float || value is double)
            {
                double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                // JSON has no literal for NaN or infinity, so those are written as null. A float
                // is formatted as a float, so 0.1f is written as 0.1 rather than its widened
                // double digits.
                output.Append(double.IsNaN(number) || double.IsInfinity(number)
                    ? "null"
                    : (value is float ? ((float)value).ToString("R", CultureInfo.InvariantCulture) : number.ToString("R", CultureInfo.InvariantCulture)));
            }
            else if (value.GetType().IsPrimitive || value is decimal)
            {
                // Integers and decimals are written as invariant-culture text, with no quotes.
                output.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (value is IDictionary)
            {
                // This test has to come before the IEnumerable one, or dictionaries would be
                // written as arrays of entries.
                WriteDictionary((IDictionary)value);
            }
            else if (value is IEnumerable)
            {
                WriteArray((IEnumerable)value);
            }
            else
            {
                WriteObject(value);
            }
        }

        private void WriteDate(DateTime value)
        {
            if (settings.DateTimeSerializer != null)
            {
                settings.DateTimeSerializer(this, value);
            }
            else
            {
                // Dates are converted to UTC first; ToUniversalTime treats an Unspecified kind as
                // local. The FFFFFFF specifier drops trailing zeros, so half a second gives
                // "...T12:00:00.5Z", and a whole second drops both the fraction and the dot.
                Write(value.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'", CultureInfo.InvariantCulture));
            }
        }

        private void WriteDictionary(IDictionary dictionary)
        {
            output.Append('{');
            bool first = true;
            foreach (DictionaryEntry entry in dictionary)
            {
                // Keys of any type become JSON names through their invariant-culture text.
                WriteName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture), ref first);
                Write(entry.Value);
            }
            output.Append('}');
        }

        private void WriteArray(IEnumerable items)
        {
            output.Append('[');
            bool first = true;
            foreach (object item in items)
            {
                if (!first)
                {
                    output.Append(',');
                }
                first = false;
                Write(item);
            }
            output.Append(']');
        }

        private void WriteObject(object value)
        {
            output.Append('{');
            bool first = true;
            foreach (MemberInfo member in JsonMembers.Of(value.GetType()))
            {
                // Names are written in JsonMembers order, properties before fields, each followed
                // by its value.
                WriteName(member.Name, ref first);
                Write(JsonMembers.GetValue(member, value));
            }
            output.Append('}');
        }

        /// <summary>
        /// The caller's first flag is shared through ref, so a comma goes before every name except
        /// the first.
        /// </summary>
        private void WriteName(string name, ref bool first)
        {
            if (!first)
            {
                output.Append(',');
            }
            first = false;
            Write(name);
            output.Append(':');
        }
    }
}

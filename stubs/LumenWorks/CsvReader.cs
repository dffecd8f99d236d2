// Replacement of the LumenWorks "Fast CSV Reader" (no registry serves it): the members the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LumenWorks.Framework.IO.Csv
{
    /// <summary>
    /// Reads delimited records from a text reader: fields split on the delimiter, a field in double
    /// quotes may hold the delimiter, line breaks and doubled quotes; empty lines are skipped.
    /// </summary>
    public class CsvReader : IEnumerable<string[]>, IDisposable
    {
        private readonly TextReader _reader;
        private readonly char _delimiter;
        private string[] _record;
        private string[] _headers;

        public CsvReader(TextReader reader, bool hasHeaders, char delimiter)
        {
            _reader = reader;
            _delimiter = delimiter;
            if (hasHeaders && ReadNextRecord())
            {
                _headers = _record;
                _record = null;
            }
        }

        public int FieldCount
        {
            get { return _record != null ? _record.Length : (_headers != null ? _headers.Length : 0); }
        }

        public string this[int field]
        {
            get
            {
                if (_record == null)
                    throw new InvalidOperationException("No current record.");
                if (field < 0 || field >= _record.Length)
                    throw new ArgumentOutOfRangeException("field", field, "The record has " + _record.Length + " fields.");
                return _record[field];
            }
        }

        /// <summary>
        /// Unlike the LumenWorks reader, which by default skips lines starting with '#' as comments
        /// and trims spaces around unquoted values, this stub reads such lines as records and keeps
        /// every space.
        /// </summary>
        public bool ReadNextRecord()
        {
            string line;
            do
            {
                line = _reader.ReadLine();
                if (line == null)
                {
                    _record = null;
                    return false;
                }
            } while (line.Trim().Length == 0);

            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            int i = 0;
            while (true)
            {
                if (i >= line.Length)
                {
                    if (quoted)
                    {
                        string next = _reader.ReadLine();
                        if (next != null)
                        {
                            field.Append('\n');
                            line = next;
                            i = 0;
                            continue;
                        }
                    }
                    fields.Add(field.ToString());
                    break;
                }
                char c = line[i];
                if (quoted)
                {
                    if (c == '"')
                    {
                        if (i + 1 < line.Length && line[i + 1] == '"')
                        {
                            field.Append('"');
                            i++;
                        }
                        else
                        {
                            quoted = false;
                        }
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"' && field.ToString().Trim().Length == 0)
                {
                    field.Length = 0;
                    quoted = true;
                }
                else if (c == _delimiter)
                {
                    fields.Add(field.ToString());
                    field.Length = 0;
                }
                else
                {
                    field.Append(c);
                }
                i++;
            }
            _record = fields.ToArray();
            return true;
        }

        public IEnumerator<string[]> GetEnumerator()
        {
            while (ReadNextRecord())
            {
                yield return _record;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}

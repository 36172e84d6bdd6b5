/*
 * Stores a workbook's distinct strings in first-seen order and maps each string to its position,
 * so a cell can refer to a string by index. Add counts every use but stores each string only once.
 * Load and Save read and write the total, the distinct count and the strings.
 */
using System.Collections.Generic;

namespace C1.WPF.Excel
{
    internal class SharedStringTable
    {
        /// <summary>
        /// Counts every Add, repeats included, so adding "a", "b", "a" gives Total 3 but Count 2.
        /// </summary>
        internal int _total;
        Dictionary<string, int> _ht;
        List<string> _list;
        C1XLBook _book;
        SharedStringTable()
        {
            _ht = new Dictionary<string, int>();
            _list = new List<string>();
            _total = 0;
        }

        public SharedStringTable(C1XLBook book):this()
        {
            _book = book;
        }

        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        public int Total
        {
            get { return _total; }
        }

        public string this[int index]
        { 
            get { return _list[index]; }
        }

        public void Clear()
        {
            _total = 0;
            _list.Clear();
            _ht.Clear();
        }

        public void Add(string value)
        {
            _total++;
            if (!_ht.ContainsKey(value))
            {
                // Count is read before the list grows, so the index matches the list position; the
                // first string gets 0.
                _ht.Add(value, Count);
                _list.Add(value);
            }
        }

        public int IndexOf(string value)
        {
            // Throws KeyNotFoundException for a string that was never added or loaded.
            return _ht[value];
        }

        internal void Load(BiffReader br)
        {
            Clear();
            _total = br.ReadInt32();
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string s = br.ReadString(_book);
                // Assigning through the indexer lets a repeated string overwrite its earlier index
                // instead of throwing.
                _ht[s] = Count;
                _list.Add(s);
            }
        }

        internal void Save(BiffWriter bw)
        {
            bw.Open(BiffCode.SST);
            bw.Write(_total);
            bw.Write(Count);
            for (int i = 0; i < Count; i++)
            {
                bw.Write(_book, this[i]);
            }
            bw.Close();
        }
    }
}

/*
 * Holds an integer ID and a name, built either directly or by parsing a pipe-separated line whose
 * first field becomes the ID and second the name.
 */
using System;

namespace LANTADEX.Pages
{
    class DicItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
        private string[] columnSeparator = new string[] { "|" };

        /// <summary>
        /// формат строки {"8|Поставщик электроэнергии"},
        /// </summary>
        public DicItem(string line)
        {
            // Empty fields are dropped before indexing, so "|8||Name" still gives 8 and Name;
            // fewer than two fields, or a non-numeric first field, throws.
            ID = Convert.ToInt32(line.Split(columnSeparator, StringSplitOptions.RemoveEmptyEntries)[0]);
            Name = line.Split(columnSeparator, StringSplitOptions.RemoveEmptyEntries)[1];
        }
        public DicItem(int id, string name)
        {
            ID = id;
            Name = name;
        }

    }
}

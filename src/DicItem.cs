/*
 * Holds an integer ID and a name, either given directly or parsed from a pipe-separated line.
 */
using System;

namespace LANTADEX
{
    public class DicItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
        private string[] columnSeparator = { "|" };

        public DicItem(string line)
        {
            // Empty fields are dropped first, so "5||Bread" gives ID 5 and Name "Bread".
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

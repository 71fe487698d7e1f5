// Stand-in for the speller SDK's BoardItem class, which no registry serves.
using System;

namespace Intendix.Board
{
    [Serializable]
    public class BoardItem
    {
        public BoardItem(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

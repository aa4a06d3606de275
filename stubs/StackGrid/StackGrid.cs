// Stand-in for the StackGrid panel (assembly StackGrid), written from AlbumEditor's calls
// (Children, ColumnCount, Render): a grid that lays its children out row by row in ColumnCount
// columns, in the order of Children.
using System.Windows;
using System.Windows.Controls;

namespace StackGrid
{
    public class StackGrid : Grid
    {
        private int _columnCount = 1;

        public int ColumnCount
        {
            get { return _columnCount; }
            set
            {
                _columnCount = value < 1 ? 1 : value;
                Render();
            }
        }

        /// <summary>
        /// Places every child in its cell: child i goes to row i / ColumnCount, column i % ColumnCount.
        /// </summary>
        public void Render()
        {
            ColumnDefinitions.Clear();
            RowDefinitions.Clear();
            for (var c = 0; c < _columnCount; c++)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }
            for (var r = 0; r * _columnCount < Children.Count; r++)
            {
                RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            for (var i = 0; i < Children.Count; i++)
            {
                SetRow(Children[i], i / _columnCount);
                SetColumn(Children[i], i % _columnCount);
            }
        }
    }
}

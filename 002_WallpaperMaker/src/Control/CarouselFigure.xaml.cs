/*
 * Rotates three Grid panels (bd1, bd2, bd3) through three on-screen slots using the storyboards
 * ToBorder1 to ToBorder3. gridList records which grid is in which slot. Each Left or Right click
 * starts one storyboard per slot and then rotates the list, so the next click animates each grid
 * from its new place.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Wallpaper.Model;

namespace Wallpaper.Maker.Control
{
    public partial class CarouselFigure : UserControl, INotifyPropertyChanged
    {
        public CarouselFigure()
        {
            InitializeComponent();
            // The control is its own DataContext, so bindings in its XAML resolve against its
            // properties, such as ItemsSource.
            this.DataContext = this;

            // FindResource throws if a key is not found, so all three storyboards must be declared
            // in the control's resources.
            ToBorder1 = (Storyboard)this.FindResource("ToBorder1");
            ToBorder2 = (Storyboard)this.FindResource("ToBorder2");
            ToBorder3 = (Storyboard)this.FindResource("ToBorder3");

            // The add order sets the starting slots: index 0 is bd1, 1 is bd2 and 2 is bd3. Both
            // click handlers index exactly three entries.
            gridList.Add(bd1);
            gridList.Add(bd2);
            gridList.Add(bd3);
        }

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IList<Wallpapers>), typeof(CarouselFigure), new PropertyMetadata());

        public IList<Wallpapers> ItemsSource
        {
            get { return (IList<Wallpapers>)this.GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        # region 原来的动画
        Storyboard ToBorder1;
        Storyboard ToBorder2;
        Storyboard ToBorder3;
        #endregion

        List<Grid> gridList = new List<Grid>();

        /// <summary>
        /// The grid at index i+1 gets ToBorder(i+1), and index 0 wraps to ToBorder3. The list then
        /// shifts left. Starting from [bd1,bd2,bd3], bd2 gets ToBorder1, bd3 gets ToBorder2 and bd1
        /// gets ToBorder3, giving [bd2,bd3,bd1]. Index i always holds the grid last sent to
        /// ToBorder(i+1).
        /// </summary>
        private void LeftCommand(object sender, RoutedEventArgs e)
        {
            gridList[1].BeginStoryboard(ToBorder1);
            gridList[2].BeginStoryboard(ToBorder2);
            gridList[0].BeginStoryboard(ToBorder3);

            Grid temp = gridList[0];
            gridList[0] = gridList[1];
            gridList[1] = gridList[2];
            gridList[2] = temp;
        }

        /// <summary>
        /// This is the reverse of LeftCommand. From [bd1,bd2,bd3], bd3 gets ToBorder1, bd1 gets
        /// ToBorder2 and bd2 gets ToBorder3, and the list becomes [bd3,bd1,bd2].
        /// </summary>
        private void RightCommand(object sender, RoutedEventArgs e)
        {

            gridList[1].BeginStoryboard(ToBorder3);
            gridList[0].BeginStoryboard(ToBorder2);
            gridList[2].BeginStoryboard(ToBorder1);

            Grid temp = gridList[2];
            gridList[2] = gridList[1];
            gridList[1] = gridList[0];
            gridList[0] = temp;

        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}

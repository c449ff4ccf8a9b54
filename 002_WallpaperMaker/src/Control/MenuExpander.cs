/*
 * An expander with two bindable extras registered without metadata, so Command defaults to null
 * and CanAdd defaults to false. Nothing in this class invokes the command; a template or caller
 * has to do that.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Wallpaper.Maker.Control
{
    public class MenuExpander : Expander
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(MenuExpander));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly DependencyProperty CanAddProperty = DependencyProperty.Register("CanAdd", typeof(bool), typeof(MenuExpander));

        public bool CanAdd
        {
            get { return (bool)GetValue(CanAddProperty); }
            set { SetValue(CanAddProperty, value); }
        }
    }
}

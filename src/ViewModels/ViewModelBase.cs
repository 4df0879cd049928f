/*
 * Base for view models whose properties notify bindings; CallerMemberName supplies the calling
 * property's name, so setters simply call OnPropertyChanged().
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ViewModels
{
    /// <summary>
    /// Raises PropertyChanged for the views' bindings.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

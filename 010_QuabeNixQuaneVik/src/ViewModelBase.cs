using System.ComponentModel;

namespace QuabeNix.QuaneVik
{
	/// <summary>
	/// Base of the view models: raises PropertyChanged (an empty name means every property).
	/// </summary>
	public abstract class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}

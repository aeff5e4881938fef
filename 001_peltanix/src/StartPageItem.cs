/*
 * Bindable start-page tile holding an image, a label and a count text, where a count of "0" is
 * stored as an empty string.
 */
namespace peltanix
{
	public class StartPageItem : ViewModelBase
	{
		private string _count;

		public string Image { get; set; }
		public string Bezeichnung { get; set; }

		public string Count
		{
			get => _count;
            set {
                if (_count != value)
                {
                    if (value == "0")
                    {
                        _count = string.Empty;
                    }
                    else
                    {
                        _count = value;
                    }
                    OnPropertyChanged(nameof(Count));
                }
            }
		}
        }
}

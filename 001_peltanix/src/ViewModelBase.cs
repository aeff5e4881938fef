namespace peltanix
{
    /// <summary>
    /// Base of the page view models. BasePage forwards its page's appearing, disappearing and back
    /// button to these overrides.
    /// </summary>
    public class ViewModelBase : ModelBase
    {
        private string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value, "Title"); }
        }

        /// <summary>
        /// Set by the first appearance of the page; a view model may reset it when its page leaves.
        /// </summary>
        public bool HasAppeared { get; set; }

        public virtual void OnAppearing()
        {
            HasAppeared = true;
        }

        public virtual void OnDisappearing()
        {
        }

        /// <summary>
        /// Returning true keeps the page open.
        /// </summary>
        public virtual bool OnBackButtonPressed()
        {
            return false;
        }
    }
}

// Replaces FreshMvvm's FreshBasePageModel: the base of every page model, with the members the app calls.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FreshMvvm
{
    public abstract class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The page bound to this model.
        /// </summary>
        public Page CurrentPage { get; set; }

        /// <summary>
        /// The model that pushed this one; it receives ReverseInit when this one pops with data.
        /// </summary>
        public FreshBasePageModel PreviousPageModel { get; set; }

        public IPageModelCoreMethods CoreMethods { get; set; }

        /// <summary>
        /// Called with the data passed when the model's page is pushed.
        /// </summary>
        public virtual void Init(object initData)
        {
        }

        /// <summary>
        /// Called with the data a pushed model hands back when it pops.
        /// </summary>
        public virtual void ReverseInit(object returnedData)
        {
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

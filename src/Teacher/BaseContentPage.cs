/*
 * Abstract ContentPage whose RaiseAppearing and RaiseDisappearing let outside code call the
 * protected OnAppearing and OnDisappearing hooks directly.
 */
using FreshMvvm;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using RaldeVik.Shared;
using RaldeVik.Shared.Interface;
using RaldeVik.Shared.Model;
using RaldeVik.Shared.Service;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
	public abstract class BaseContentPage : ContentPage
	{
        public BaseContentPage()
        {
            
        }

        public void RaiseAppearing()
        {
            OnAppearing();
        }

        public void RaiseDisappearing()
        {
            OnDisappearing();
        }
    }
}

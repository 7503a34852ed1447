/*
 * Builds a Xamarin.Forms page for a FreshMvvm page model. Overloads resolve the page model from
 * FreshIOC when none is given, map its type to a page type name and resolve that page from the
 * container. Binding sets CurrentPage and CoreMethods before Init runs, then assigns
 * BindingContext last.
 */
using System;
using FreshMvvm;
using Xamarin.Forms;

namespace RaldeVik.Shared.Service
{
    public class PopupablePageModelResolver
    {
        /// <summary>
        /// Static and settable, so replacing it changes name mapping for every later call.
        /// </summary>
        public static IFreshPageModelMapper PageModelMapper { get; set; } = new PageModelMapper();

        public static Page ResolvePageModel<T>() where T : FreshBasePageModel
        {
            return ResolvePageModel<T>(null);
        }

        public static Page ResolvePageModel<T>(object initData) where T : FreshBasePageModel
        {
            T pageModel = FreshIOC.Container.Resolve<T>();

            return ResolvePageModel(initData, pageModel);
        }

        /// <summary>
        /// Resolve page based on the view model
        /// </summary>
        public static Page ResolvePageModel<T>(object data, T pageModel) where T : FreshBasePageModel
        {
            // Uses the instance's runtime type rather than T, so a subclass passed as its base
            // still maps to its own page.
            return ResolvePageModel(pageModel.GetType(), data, pageModel);
        }

        public static Page ResolvePageModel(Type type, object data)
        {
            FreshBasePageModel pageModel = FreshIOC.Container.Resolve(type) as FreshBasePageModel;
            return ResolvePageModel(type, data, pageModel);
        }

        public static Page ResolvePageModel(Type type, object data, FreshBasePageModel pageModel)
        {
            var pageTypeName = PageModelMapper.GetPageTypeName(type);
            Type pageType = Type.GetType(pageTypeName);

            // Type.GetType gives null for an unknown name, which becomes an exception naming it.
            if (pageType == null)
            {
                throw new Exception($"{pageTypeName} not found");
            }

            Page page = (Page)FreshIOC.Container.Resolve(pageType);
            BindingPageModel(data, page, pageModel);
            return page;
        }

        public static Page BindingPageModel(object data, Page targetPage, FreshBasePageModel pageModel)
        {
            pageModel.CurrentPage = targetPage;
            pageModel.CoreMethods = new PopupablePageModelCoreMethods(targetPage, pageModel);
            pageModel.Init(data);

            targetPage.BindingContext = pageModel;
            return targetPage;
        }
    }
}

using System;
using System.Reflection;
using FreshMvvm;

namespace RaldeVik.Shared.Service
{
    /// <summary>
    /// The page of a page model is its name without "ViewModel", in the page model's assembly:
    /// LoginViewModel shows on Login, AbacusAddStudentPageViewModel on AbacusAddStudentPage.
    /// </summary>
    public class PageModelMapper : IFreshPageModelMapper
    {
        public string GetPageTypeName(Type pageModelType)
        {
            string name = pageModelType.FullName;
            if (name.EndsWith("ViewModel", StringComparison.Ordinal))
            {
                name = name.Substring(0, name.Length - "ViewModel".Length);
            }
            return name + ", " + pageModelType.GetTypeInfo().Assembly.FullName;
        }
    }
}

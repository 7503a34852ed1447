// Replaces FreshMvvm's IFreshPageModelMapper: names the page type that shows a page model.
using System;

namespace FreshMvvm
{
    public interface IFreshPageModelMapper
    {
        string GetPageTypeName(Type pageModelType);
    }
}

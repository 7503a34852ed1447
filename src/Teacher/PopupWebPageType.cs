/*
 * Tells a popup web page showing the service agreement from an ordinary web page.
 */
using RaldeVik.Shared.Model;
using RaldeVik.Shared.Service;

namespace RaldeVik.Teacher
{
    public enum PopupWebPageType
    {
        Agreement,//服务协议
        NormalWeb//正常的网页
    }

}

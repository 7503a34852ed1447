/*
 * Backs a popup that shows one message from a message list and lets the user act on it. Init hands
 * a MessageListItem to LoadData, which fetches either a class-management request or a common
 * notice on a worker thread and copies the result into the bound properties. The shared field
 * dataId carries the outcome to the commands: -1 after a failed load, 0 initially and after
 * OperateCommand removes the session, otherwise the server id. YesCommand and NoCommand answer a
 * class-management request and OperateCommand navigates or deletes. ClosedCommand marks the
 * session read or, after a failed load, hands off to OperateCommand.
 */
using System;
using System.Collections.Generic;
using FreshMvvm;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using RaldeVik.Shared;
using RaldeVik.Shared.Model;
using RaldeVik.Shared.Model.DB;
using RaldeVik.Shared.Service;
using Newtonsoft.Json;

namespace RaldeVik.Teacher
{
    public class SystemMessagePageViewModel : FreshBasePageModel
    {
        /// <summary>
        /// Session of the list item; each command that closes the popup raises a read or removed
        /// event for it.
        /// </summary>
        string sessionId = string.Empty;
        /// <summary>
        /// Server id of the loaded message, sent back by YesCommand and NoCommand; -1 marks a
        /// failed load and 0 makes those commands return without a request.
        /// </summary>
        int dataId;
        /// <summary>
        /// Set only for class-management requests; YesCommand reads its OPCode to decide whether to
        /// ask for confirmation.
        /// </summary>
        EducationalNews _eduMessage;
        /// <summary>
        /// Set only when a common message's details are of the URL type; OperateCommand passes it
        /// as the popup's result.
        /// </summary>
        CommonMessageContentDetails _messageDetails;

        /// <summary>
        /// 信息题目
        /// </summary>
        private string title = "系统通知";

        /// <summary>
        /// 获取或设置信息内容
        /// </summary>
        private string content;

        /// <summary>
        /// 获取或设置发送账号
        /// </summary>
        private string fromAccount;

        /// <summary>
        /// 获取或设置时间显示
        /// </summary>
        private string displayTime;

        /// <summary>
        /// 获取或设置忙碌标志
        /// </summary>
        private bool isLoading;

        /// <summary>
        /// 获取或设置需要选择标志
        /// </summary>
        private bool needChoose;

        /// <summary>
        /// 获取或设置可以跳转标志
        /// </summary>
        private bool canNavigate;

        /// <summary>
        /// 获取或设置发送账号
        /// </summary>
        public string FromAccount
        {
            get => fromAccount;
            set
            {
                // The ordinal comparison skips the change notification when the value is
                // unchanged; the other setters follow the same pattern.
                if (string.Equals(fromAccount, value, StringComparison.Ordinal))
                    return;
                fromAccount = value;
                RaisePropertyChanged(nameof(FromAccount));
            }
        }

        /// <summary>
        /// 获取或设置时间显示
        /// </summary>
        public string DisplayTime
        {
            get => displayTime;
            set
            {
                if (string.Equals(displayTime, value, StringComparison.Ordinal))
                    return;
                displayTime = value;
                RaisePropertyChanged(nameof(DisplayTime));
            }
        }

        /// <summary>
        /// 获取或设置信息内容
        /// </summary>
        public string Content
        {
            get => content;
            set
            {
                if (string.Equals(content, value, StringComparison.Ordinal))
                    return;
                content = value;
                RaisePropertyChanged(nameof(Content));
            }
        }

        /// <summary>
        /// 获取或设置忙碌标志
        /// </summary>
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading == value)
                    return;
                isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// 获取或设置需要选择标志
        /// </summary>
        public bool NeedChoose
        {
            get => needChoose;
            set
            {
                if (needChoose == value)
                    return;
                needChoose = value;
                RaisePropertyChanged(nameof(NeedChoose));
            }
        }

        /// <summary>
        /// 获取或设置可以跳转标志
        /// </summary>
        public bool CanNavigate
        {
            get => canNavigate;
            set
            {
                if (canNavigate == value)
                    return;
                canNavigate = value;
                RaisePropertyChanged(nameof(CanNavigate));
            }
        }

        /// <summary>
        /// 获取或设置信息题目
        /// </summary>
        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                    return;
                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// LoadData is async void, so Init returns before the fetch finishes and the properties
        /// update when it completes; initData is expected to be a MessageListItem.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            LoadData(initData as MessageListItem);
        }

        /// <summary>
        /// Fetches the message on a worker thread and fills the bound properties; IsLoading is true
        /// meanwhile.
        /// </summary>
        async void LoadData(MessageListItem item)
        {
            IsLoading = true;
            sessionId = item.SessionId;

            // The blocking .Result calls run on a pool thread through Task.Run, so the caller's
            // thread is not held while the request is sent.
            var result = await Task.Run(() =>
            {
                // 班级管理请求
                if (item.MessageType == SessionType.RequestAdmin)
                {
                    // Class-management requests need an approve or reject choice, made through
                    // YesCommand and NoCommand.
                    NeedChoose = true;
                    Title = "教务信息";

                    // op 0 with the item's AttachData as id fetches the request; only the first
                    // returned entry is used, and its Id later goes back to the server with op 1.
                    var requestResult = RestService.SendRequest(new Dictionary<string, string>
                    {
                        { "op", "0" },
                        { "id", item.AttachData }
                    }, "class", "man_request").Result;

                    if (requestResult.Code == RequestResultCode.Success)
                    {
                        var eduMsgs = JsonConvert.DeserializeObject<List<EducationalNews>>(requestResult.Data.ToString());

                        if (eduMsgs != null && eduMsgs.Count > 0)
                        {
                            _eduMessage = eduMsgs[0];

                            return new ServerCommonMessage
                            {
                                Type = ServerMessageType.User,
                                Content = _eduMessage.NewsDetail,
                                Id = _eduMessage.Id,
                                SendTime = _eduMessage.SendTime
                            };
                        }
                    }
                }
                // 全局通知
                else
                {
                    // 并没有服务器数据ID
                    if (string.IsNullOrEmpty(item.AttachData))
                    {
                        // Without a server id the message is built from the list item alone and no
                        // request is made; FromUser and Id keep their defaults.
                        return new ServerCommonMessage
                        {
                            Type = ServerMessageType.System,
                            Content = item.Outline,
                            SendTime = item.FromTime
                        };
                    }

                    NeedChoose = false;
                    var requestResult = RestService.SendRequest(new Dictionary<string, string>
                    {
                        { "id", item.AttachData }
                    }, "common", "message").Result;

                    if (requestResult.Code == RequestResultCode.Success)
                    {
                        var messages = JsonConvert
                            .DeserializeObject<List<ServerCommonMessage>>(requestResult.Data.ToString());

                        if (messages != null && messages.Count > 0)
                        {
                            var message = messages[0];

                            try
                            {
                                // The message's Content is itself JSON; on success it is replaced
                                // by DisplayContent. Any parse failure, including null details, is
                                // swallowed and the raw Content is shown.
                                var details = JsonConvert
                                    .DeserializeObject<CommonMessageContentDetails>(message.Content);

                                message.Content = details.DisplayContent;

                                // Only a URL message enables navigation. The details are kept so
                                // that OperateCommand can hand them back when the popup closes.
                                if (details.ContentType == CommonMessageContentDetails.TYPE_URL)
                                {
                                    _messageDetails = details;
                                    CanNavigate = true;
                                }
                            }
                            catch { }

                            return message;
                        }
                    }
                }

                // Reached when a request fails or returns no entries, for either message kind.
                return null;
            });

            // Setting dataId to -1 makes ClosedCommand route through OperateCommand, which removes
            // the session, as the hint text tells the user.
            if (result == null)
            {
                Content = "提示：获取信息失败，可能已过期或已处理，请删除该信息（或关闭窗口自动删除）";
                NeedChoose = false;
                dataId = -1;
            }
            else
            {
                // Only common notices are marked read here; a class-management request stays until
                // it is answered or removed.
                if (item.MessageType != SessionType.RequestAdmin)
                {
                    GlobalData.Current.RaiseReadMessage(sessionId);
                }

                dataId = result.Id;
                FromAccount = result.FromUser;
                Content = result.Content;

                try
                {
                    // If the conversion throws ArgumentOutOfRangeException, the value is retried
                    // divided by 1000, so 5000000 becomes 5000; an exception from the retry is not
                    // caught.
                    DisplayTime = result.SendTime.ServerTimeToLocal().ToString("yyyy年MM月dd日 HH:mm");
                }
                catch (ArgumentOutOfRangeException)
                {
                    DisplayTime = (result.SendTime / 1000).ServerTimeToLocal().ToString("yyyy年MM月dd日 HH:mm");
                }
            }
            IsLoading = false;
        }

        /// <summary>
        /// 关闭命令
        /// </summary>
        /// <value>The close command.</value>
        public ICommand ClosedCommand
        {
            get
            {
                // Each get builds a new command, and every branch must complete tcs so the
                // awaiting command finishes.
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    if (dataId == -1)
                    {
                        // Execute is not awaited, so tcs is completed while OperateCommand may
                        // still be closing the popup.
                        OperateCommand.Execute(null);
                    }
                    else
                    {
                        // A loaded message is only marked read on close, so a class-management
                        // request that was not answered stays in its session.
                        GlobalData.Current.RaiseReadMessage(sessionId);
                        await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel();
                    }
                    tcs.SetResult(true);
                });
            }
        }

        /// <summary>
        /// 同意命令
        /// </summary>
        /// <value>The yes command.</value>
        public ICommand YesCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // dataId 0 is its initial value or the value OperateCommand sets after
                    // removing the session; nothing is sent then.
                    if (dataId == 0)
                    {
                        tcs.SetResult(true);
                        return;
                    }

                    // OPCode 1 and 3 are the irreversible cases the alert texts describe, a class
                    // promotion and a class deletion; choosing the second button ends the command
                    // without sending.
                    if (_eduMessage != null && (_eduMessage.OPCode == 1 || _eduMessage.OPCode == 3))
                    {
                        string displayText = _eduMessage.OPCode == 1 ? "升班完成后课程将不可逆，确定批准吗？" : "班级删除后将无法恢复，确定批准吗？";
                        if (!(await CoreMethods.DisplayAlert("提示", displayText, "确定", "再想想"))) { tcs.SetResult(true); return; }
                    }

                    // op 1 answers the request; flag 1 approves here and flag 2 rejects in
                    // NoCommand.
                    var result = await RestService.SendRequest(new Dictionary<string, string>
                    {
                        { "op", "1" },
                        { "id", dataId.ToString() },
                        { "flag", "1" }
                    }, "class", "man_request");

                    if (result.Code == RequestResultCode.Success)
                    {
                        // On success the session is removed rather than marked read and the popup
                        // closes; on failure the server's Data is shown and the popup stays open.
                        GlobalData.Current.RaiseSessionRemoved(sessionId);
                        await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel();
                    }
                    else
                    {
                        await CoreMethods.DisplayAlert("错误", result.Data.ToString(), "确定");
                    }

                    tcs.SetResult(true);
                });
            }
        }

        /// <summary>
        /// 拒绝命令
        /// </summary>
        /// <value>The no command.</value>
        public ICommand NoCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // Same guard as YesCommand; rejecting asks for no confirmation.
                    if (dataId == 0) { tcs.SetResult(true); return; }

                    var result = await RestService.SendRequest(new Dictionary<string, string>
                    {
                        { "op", "1" },
                        { "id", dataId.ToString() },
                        { "flag", "2" }
                    }, "class", "man_request");

                    if (result.Code == RequestResultCode.Success)
                    {
                        GlobalData.Current.RaiseSessionRemoved(sessionId);
                        await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel();
                    }
                    else
                    {
                        await CoreMethods.DisplayAlert("错误", result.Data.ToString(), "确定");
                    }

                    tcs.SetResult(true);
                });
            }
        }

        /// <summary>
        /// 操作命令
        /// </summary>
        /// <value>The operate command.</value>
        public ICommand OperateCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // CanNavigate becomes true only after a URL-type message loaded, so
                    // _messageDetails is set when it is passed back as the pop result.
                    if (CanNavigate)
                    {
                        GlobalData.Current.RaiseReadMessage(sessionId);
                        await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel(_messageDetails);
                    }
                    else if (!string.IsNullOrEmpty(sessionId))
                    {
                        // Resetting dataId makes YesCommand and NoCommand return without a request
                        // if run afterwards. With an empty sessionId neither branch runs and the
                        // popup stays open.
                        dataId = 0;
                        GlobalData.Current.RaiseSessionRemoved(sessionId);
                        await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel();
                    }

                    tcs.SetResult(true);
                });
            }
        }
    }
}

/*
 * Backs a settings popup with three frames: system settings, the rules frame and a contact-us
 * feedback form. SettingFrameVisible and PageNameString are always set together by the navigation
 * commands, so the visible frame and its title stay in step. The push and Wi-Fi switches are
 * loaded from Settings in Init. The push switch is written back and applied each time it changes;
 * both are saved again when the popup closes. A feedback image chosen through AddImageCommand is
 * kept as a path and a preview, and SendFeedbackCommand posts it as a multipart form with the
 * text. ContectUsBackCommand resets the whole form.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Input;
using System.Collections.Generic;
using Xamarin.Forms;
using FreshMvvm;
using Newtonsoft.Json;
using RaldeVik.Shared;
using RaldeVik.Shared.Model;
using RaldeVik.Shared.Service;
using RaldeVik.Shared.Interface;
using RaldeVik.Shared.Interfaces;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace RaldeVik.Teacher
{
    public class AbacusSettingPageViewModel : FreshBasePageModel
    {
        /// <summary>
        /// Paths of images to attach to feedback; SetSelectedImage keeps this at no more than one
        /// entry, and SendFeedbackCommand turns each entry into a numbered form file.
        /// </summary>
        private List<string> _feedbackImages = new List<string>();

        private string _ruleText = string.Empty;
        public string RuleText
        {
            get
            {
                return _ruleText;
            }

            set
            {
                if (string.Equals(_ruleText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _ruleText = value;
                RaisePropertyChanged(nameof(RuleText));
            }
        }

        /// <summary>
        /// Chooses which frame the view shows; RulesCommand, HelpCommand and ContectUsBackCommand
        /// each move to one value and also set the matching title.
        /// </summary>
        private SettingPageIndex _settingFrameVisible = SettingPageIndex.SystemSetting;
        public SettingPageIndex SettingFrameVisible
        {
            get
            {
                return _settingFrameVisible;
            }

            set
            {
                if (_settingFrameVisible == value)
                {
                    return;
                }

                _settingFrameVisible = value;
                RaisePropertyChanged(nameof(SettingFrameVisible));
            }
        }

        /// <summary>
        /// This prompt text is also the starting value. SendFeedbackCommand treats this exact string
        /// as "nothing typed", and ContectUsBackCommand restores it. All three copies must stay
        /// identical.
        /// </summary>
        private string _descriptionText = "反馈意见(最多可输入300字)";
        public string DescriptionText
        {
            get
            {
                return _descriptionText;
            }

            set
            {
                if (string.Equals(_descriptionText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _descriptionText = value;
                RaisePropertyChanged(nameof(DescriptionText));
            }
        }

        private string _telephone = string.Empty;
        public string Telephone
        {
            get
            {
                return _telephone;
            }

            set
            {
                if (string.Equals(_telephone, value, StringComparison.Ordinal))
                {
                    return;
                }

                _telephone = value;
                RaisePropertyChanged(nameof(Telephone));
            }
        }

        private string _pageNameString = "系统设置";
        public string PageNameString
        {
            get
            {
                return _pageNameString;
            }

            set
            {
                if (string.Equals(_pageNameString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _pageNameString = value;
                RaisePropertyChanged(nameof(PageNameString));
            }
        }

        /// <summary>
        /// Starts true, so Init only runs OnPushSwitchToggledChanged when the stored setting is
        /// false; a stored true leaves the setter at its early return.
        /// </summary>
        private bool _pushSwitchToggled = true;
        public bool PushSwitchToggled
        {
            get
            {
                return _pushSwitchToggled;
            }

            set
            {
                if (_pushSwitchToggled == value)
                {
                    return;
                }

                _pushSwitchToggled = value;
                // Applies the change before raising PropertyChanged, so the stored setting and the
                // messaging manager already match by the time the view sees the new value.
                OnPushSwitchToggledChanged();
                RaisePropertyChanged(nameof(PushSwitchToggled));
            }
        }

        /// <summary>
        /// Unlike the push switch, a change here is not persisted immediately; only ClosedCommand
        /// writes it to Settings.
        /// </summary>
        private bool _wifiSwitchToggled = true;
        public bool WifiSwitchToggled
        {
            get
            {
                return _wifiSwitchToggled;
            }

            set
            {
                if (_wifiSwitchToggled == value)
                {
                    return;
                }

                _wifiSwitchToggled = value;
                RaisePropertyChanged(nameof(WifiSwitchToggled));
            }
        }

        /// <summary>
        /// True only while SendFeedbackCommand is waiting on the feedback post.
        /// </summary>
        private bool _isLoading = false;
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }

            set
            {
                if (_isLoading == value)
                {
                    return;
                }

                _isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Kept in step with PreviewImage by AddImageCommand and ClearImageCommand, not by the
        /// PreviewImage setter.
        /// </summary>
        private bool _previewImgVisible;
        public bool PreviewImgVisible
        {
            get
            {
                return _previewImgVisible;
            }

            set
            {
                if (_previewImgVisible == value)
                {
                    return;
                }

                _previewImgVisible = value;
                RaisePropertyChanged(nameof(PreviewImgVisible));
            }
        }

        private ImageSource _previewImage = null;
        public ImageSource PreviewImage
        {
            get
            {
                return _previewImage;
            }

            set
            {
                if (object.Equals(_previewImage, value))
                {
                    return;
                }

                _previewImage = value;
                RaisePropertyChanged(nameof(PreviewImage));
            }
        }

        private string _appVersion = string.Empty;
        public string AppVersion
        {
            get
            {
                return _appVersion;
            }

            set
            {
                if (string.Equals(_appVersion, value, StringComparison.Ordinal))
                {
                    return;
                }

                _appVersion = value;
                RaisePropertyChanged(nameof(AppVersion));
            }
        }

        /// <summary>
        /// Copies the persisted switch values into the bound properties and builds the version
        /// label by prefixing "v" to the native version name.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            PushSwitchToggled = Settings.PushSwitch;
            WifiSwitchToggled = Settings.WifiSwitch;
            AppVersion = "v" + DependencyService.Get<INativeFunctions>().AppVersionName();
        }

        /// <summary>
        /// Persists the push choice and enables or disables push notifications to match it; called
        /// only from the PushSwitchToggled setter after a real change.
        /// </summary>
        private void OnPushSwitchToggledChanged()
        {
            Settings.PushSwitch = PushSwitchToggled;

            DependencyService.Get<IMessagingManager>().SetPushNotificationEnable(PushSwitchToggled);
        }

        /// <summary>
        /// A new command is built on each get, as with the other command properties here; no state
        /// is held between executions.
        /// </summary>
        public ICommand ClosedCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // Saves both switches again, so a Wi-Fi change made in this popup is kept,
                    // then drops the preview before the popup is dismissed.
                    Settings.PushSwitch = PushSwitchToggled;
                    Settings.WifiSwitch = WifiSwitchToggled;
                    PreviewImage = null;
                    // Assumes CoreMethods is a PopupablePageModelCoreMethods, meaning the page was
                    // opened as a popup; with any other core methods the cast yields null and the
                    // call throws.
                    await (CoreMethods as PopupablePageModelCoreMethods).PopPopupPageModel();
                    tcs.SetResult(true);
                });
            }
        }

        public Command RulesCommand
        {
            get
            {
                return new Command(() =>
                {
                    SettingFrameVisible = SettingPageIndex.RuleSetting;
                    PageNameString = "积分规则";
                });
            }
        }

        public Command HelpCommand
        {
            get
            {
                return new Command(() =>
                {
                    SettingFrameVisible = SettingPageIndex.HelpSetting;
                    PageNameString = "联系我们";
                });
            }
        }

        /// <summary>
        /// Returns from the contact frame to system settings and clears every feedback input. The
        /// success path of SendFeedbackCommand also runs it.
        /// </summary>
        public Command ContectUsBackCommand
        {
            get
            {
                return new Command(() =>
                {
                    SettingFrameVisible = SettingPageIndex.SystemSetting;
                    PageNameString = "系统设置";
                    // Must match the prompt in the field initializer and in SendFeedbackCommand's
                    // empty check, or a restored form would count as typed text.
                    DescriptionText = "反馈意见(最多可输入300字)";
                    Telephone = string.Empty;
                    // Clears the preview, its visibility flag and the stored image path, so no
                    // image carries over to the next feedback.
                    ClearImageCommand.Execute(null);
                });
            }
        }

        /// <summary>
        /// Validates the text, packs text and optional image into a form post and reports the
        /// outcome. On success it resets the form; on failure the input is left as it was.
        /// </summary>
        public ICommand SendFeedbackCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    // Null, empty, or still the untouched prompt all count as no feedback; each
                    // case stops with an alert and completes the command.
                    if (string.IsNullOrEmpty(DescriptionText) || "反馈意见(最多可输入300字)" == DescriptionText)
                    {
                        await CoreMethods.DisplayAlert("提示", "反馈意见不能为空", "确定");
                        tcs.SetResult(true);
                        return;
                    }

                    // Counts UTF-16 characters: 300 passes and 301 is refused.
                    if (DescriptionText.Length > 300)
                    {
                        await CoreMethods.DisplayAlert("提示", "反馈意见超出长度，最多300字", "确定");
                        tcs.SetResult(true);
                        return;
                    }

                    // Every field but content and telephone is sent as an empty string; the
                    // property names here become the JSON keys the server receives.
                    var feedbackContent = new
                    {
                        content = DescriptionText,
                        telephone = Telephone,
                        email = string.Empty,
                        qq = string.Empty,
                        wechat = string.Empty,
                        device = string.Empty,
                        os = string.Empty,
                        os_version = string.Empty,
                        app_version = string.Empty,
                        channel = string.Empty,
                        remark = string.Empty
                    };

                    IsLoading = true;
                    RequestResult result = null;

                    // The JSON goes into the form as UTF-8 bytes encoded in Base64, for example
                    // the text {"content":"a"...} becomes a single Base64 string under the "data"
                    // key.
                    var dataJson = JsonConvert.SerializeObject(feedbackContent);
                    var dataBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataJson));

                    var formDatas = new List<HttpFormItem>();

                    // Numbering starts at 1, so images are sent under keys file1, file2 and onward
                    // in list order; with the one-path list this is always file1.
                    int i = 1;
                    var fileHelper = DependencyService.Get<IFileHelper>();
                    foreach (var path in _feedbackImages)
                    {
                        // Only the lowercased file name is sent, for example a path ending in
                        // IMG_01.JPG becomes img_01.jpg.
                        var fileName = Path.GetFileName(path).ToLower();
                        formDatas.Add(new HttpFormItem
                        {
                            Key = "file" + (i++),
                            Value = string.Empty,
                            FileName = fileName,
                            FileContent = fileHelper.LoadFile(path)
                        });

                    }
                    // Added after the files, so the data item is always the last form part.
                    formDatas.Add(new HttpFormItem
                    {
                        Key = "data",
                        Value = dataBase64
                    });

                    result = await RestService.PostForm(formDatas, "common", "feedback");

                    // Only file items carry a FileContent; the data item has none, so the null
                    // check skips it. Streams are disposed after the post whatever its result.
                    foreach (var formData in formDatas)
                    {
                        if (formData.FileContent != null)
                        {
                            formData.FileContent.Dispose();
                        }
                    }


                    // Success needs both a success code and non-null data; a success code with
                    // null data falls into the error branch.
                    if (result.Code == RequestResultCode.Success && result.Data != null)
                    {
                        await CoreMethods.DisplayAlert("提示", "反馈成功", "确定");
                        ContectUsBackCommand.Execute(null);
                    }
                    else
                    {
                        // The error alert shows the response data as text, which is null when Data
                        // is null.
                        await CoreMethods.DisplayAlert("错误", result.Data?.ToString(), "确定");
                    }

                    IsLoading = false;
                    tcs.SetResult(true);
                });
            }
        }

        /// <summary>
        /// Lets the user take a photo or pick one from the gallery. The new file's path replaces
        /// the stored one, and the stream is shown as the preview. Any exception in the flow is
        /// swallowed so the command still completes, and visibility then follows whether a preview
        /// exists.
        /// </summary>
        public ICommand AddImageCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    try
                    {
                        // The returned text is the label of the chosen button, so the comparisons
                        // below must use the same literals; cancel or any other result skips both
                        // branches.
                        var action = await CoreMethods.DisplayActionSheet(null, "取消", null, "拍照", "从相册选择");

                        if (action == "拍照")
                        {
                            // The plugin is initialized before its availability flags are read;
                            // the gallery branch reads IsPickPhotoSupported without this call.
                            await CrossMedia.Current.Initialize();

                            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                            {
                                await CoreMethods.DisplayAlert("提示", "相机不可用", "确定");
                                tcs.SetResult(true);
                                return;
                            }

                            // Saved under a "temp" directory with a name built from the local time
                            // to the second, for example opt followed by the yyyyMMddHHmmss stamp
                            // and ".jpg".
                            var cameraOptions = new StoreCameraMediaOptions
                            {
                                PhotoSize = PhotoSize.Small,
                                Directory = "temp",
                                Name = "opt" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg",
                                ModalPresentationStyle = MediaPickerModalPresentationStyle.OverFullScreen
                            };

                            var file = await CrossMedia.Current.TakePhotoAsync(cameraOptions);
                            // A null file means no photo was taken; the command completes early
                            // and the earlier image and preview stay.
                            if (file == null)
                            {
                                tcs.SetResult(true);
                                return;
                            }

                            // Stores the path before the preview is set, so the path and the
                            // preview refer to the same capture.
                            SetSelectedImage(file.Path);

                            // The factory runs when the image is loaded, not here: it opens the
                            // file stream and then disposes the MediaFile. If that throws, it
                            // returns null instead of a stream.
                            PreviewImage = ImageSource.FromStream(() =>
                            {
                                try
                                {
                                    var stream = file.GetStream();
                                    file.Dispose();
                                    return stream;
                                }
                                catch (Exception)
                                {
                                    return null;
                                }
                            });
                        }
                        else if (action == "从相册选择")
                        {
                            // The action-sheet dialogs and the early returns call tcs.SetResult
                            // before returning, so the awaiting command never waits forever.
                            if (!CrossMedia.Current.IsPickPhotoSupported)
                            {
                                await CoreMethods.DisplayAlert("提示", "无法从相册选择图片", "确定");
                                tcs.SetResult(true);
                                return;
                            }

                            var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                            {
                                PhotoSize = PhotoSize.Small,
                                ModalPresentationStyle = MediaPickerModalPresentationStyle.OverFullScreen
                            });

                            if (file == null)
                            {
                                tcs.SetResult(true);
                                return;
                            }

                            SetSelectedImage(file.Path);

                            PreviewImage = ImageSource.FromStream(() =>
                            {
                                try
                                {
                                    var stream = file.GetStream();
                                    file.Dispose();
                                    return stream;
                                }
                                catch (Exception)
                                {
                                    return null;
                                }
                            });
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // Runs after every branch that does not return early, including the
                    // swallowed-exception path; a cancelled choice leaves an existing preview
                    // visible.
                    PreviewImgVisible = PreviewImage != null;
                    tcs.SetResult(true);
                });
            }
        }

        /// <summary>
        /// Resets the preview, its flag and the stored paths together, then forces a garbage
        /// collection after dropping the image references.
        /// </summary>
        public ICommand ClearImageCommand
        {
            get
            {
                return new Command(() =>
                {
                    PreviewImage = null;
                    PreviewImgVisible = false;
                    _feedbackImages.Clear();
                    GC.Collect();
                });
            }
        }

        /// <summary>
        /// Replaces rather than appends, so feedback carries at most one image: the most recent one
        /// chosen.
        /// </summary>
        private void SetSelectedImage(string path)
        {
            _feedbackImages.Clear();
            _feedbackImages.Add(path);
        }

        /// <summary>
        /// Opens the web page model with the agreement type, false, and the user agreement and
        /// privacy policy URLs in that order.
        /// </summary>
        public ICommand AgreementCommand
        {
            get
            {
                return new FreshAwaitCommand(async (obj, tcs) =>
                {
                    await CoreMethods.PushPageModel<PopupWebPageViewModel>(new PopupWebPageData(PopupWebPageType.Agreement, false, new string[] { CommonConstant.URL_USER_AGREEMENT, CommonConstant.URL_PRIVACY_POLICY }));
                    tcs.SetResult(true);
                });
            }
        }
    }
}

/*
 * Resets a teacher's password in three steps. SendCodeCommand validates the phone number, requests
 * an SMS code and starts a 60-second resend countdown. VerifyCodeCommand checks the code for the
 * same number and reveals the modify section. ConfirmCommand validates and submits the new
 * password, stores the username and pops back. _verifiedName links the steps: it is set only after
 * a successful send.
 */
using FreshMvvm;
using RaldeVik.Shared;
using RaldeVik.Shared.Control;
using RaldeVik.Shared.Model;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace RaldeVik.Teacher
{
	public class GetbackPasswordPageViewModel : FreshBasePageModel
	{
		/// <summary>
		/// Created on the first successful send and reused afterwards; it calls SendCode_OnTimer
		/// once a second until stopped.
		/// </summary>
		private CustomTimer _buttonTimer;
		private int _timerCounter;
		/// <summary>
		/// The phone number the last code was sent to. Verification refuses any other number, and
		/// after a reset it becomes Settings.LastUsername.
		/// </summary>
		private string _verifiedName = string.Empty;

		private bool _isModifyVisible;
		public bool IsModifyVisible
		{
			get { return _isModifyVisible; }
			set
			{
				if (_isModifyVisible == value)
					return;

				_isModifyVisible = value;
				RaisePropertyChanged("IsModifyVisible");
			}
		}

		private string _sendText = "获取验证码";
		public string SendText
		{
			get { return _sendText; }
			set
			{
				if (string.Equals(_sendText, value, StringComparison.Ordinal))
					return;

				_sendText = value;
				RaisePropertyChanged("SendText");
			}
		}

		private bool _isSendable = true;
		public bool IsSendable
		{
			get { return _isSendable; }
			set
			{
				if (_isSendable == value)
					return;

				_isSendable = value;
				RaisePropertyChanged("IsSendable");
			}
		}

		private string _phoneNumber = string.Empty;
		public string PhoneNumber
		{
			get { return _phoneNumber; }
			set
			{
				if (string.Equals(_phoneNumber, value, StringComparison.Ordinal))
					return;

				_phoneNumber = value;
				RaisePropertyChanged("PhoneNumber");
			}
		}

		private string _validText = string.Empty;
		public string ValidText
		{
			get { return _validText; }
			set
			{
				if (string.Equals(_validText, value, StringComparison.Ordinal))
					return;

				_validText = value;
				RaisePropertyChanged("ValidText");
			}
		}

		private string _newPassword = string.Empty;
		public string NewPassword
		{
			get { return _newPassword; }
			set
			{
				if (string.Equals(_newPassword, value, StringComparison.Ordinal))
					return;

				_newPassword = value;
				RaisePropertyChanged("NewPassword");
			}
		}

		private string _confirmNewPassword = string.Empty;
		public string ConfirmNewPassword
		{
			get { return _confirmNewPassword; }
			set
			{
				if (string.Equals(_confirmNewPassword, value, StringComparison.Ordinal))
					return;

				_confirmNewPassword = value;
				RaisePropertyChanged("ConfirmNewPassword");
			}
		}

		public override void Init(object initData)
		{
			base.Init(initData);
			// A null initData leaves the phone field empty; anything else prefills it via
			// ToString.
			if (initData == null) return;
			PhoneNumber = initData.ToString();
		}

		public ICommand BackCommand { get { return new FreshAwaitCommand((obj, tcs) => { CoreMethods.PopPageModel(true); tcs.SetResult(true); }); } }

		public ICommand SendCodeCommand
		{
			get
			{
				return new FreshAwaitCommand(async (obj, tcs) => 
				{
					// IsSendable is false during the countdown, so taps are ignored until the
					// timer re-enables sending.
					if (!IsSendable)
					{
						tcs.SetResult(true);
						return;
					}

					// The trimmed value is written back, so the later comparison with
					// _verifiedName sees the same text that was sent.
					PhoneNumber = PhoneNumber.Trim();
					if (string.IsNullOrEmpty(PhoneNumber) || !CommonConstant.CheckMobilephone(PhoneNumber))
					{
						await CoreMethods.DisplayAlert("错误", "请输入正确的手机号", "确定");
						tcs.SetResult(true);
						return;
					}

					var result = await RestService.SendRequest(new Dictionary<string, string> {
						{ "account", PhoneNumber },
						{ "role", ((int)RoleType.Teacher).ToString() }
					}, "account", "send_msg");
					if (result.Code != RequestResultCode.Success)
					{
						await CoreMethods.DisplayAlert("错误", result.Data.ToString(), "确定");
						tcs.SetResult(true);
						return;
					}

					await CoreMethods.DisplayAlert("信息", "验证码发送成功", "确定");
					// The label shows 60 at once; each tick then decrements the counter in
					// SendCode_OnTimer.
					_timerCounter = 60;
					SendText = $"{_timerCounter}秒后重新发送";
					if (_buttonTimer == null) _buttonTimer = new CustomTimer(TimeSpan.FromSeconds(1), SendCode_OnTimer);
					_buttonTimer.Start();
					IsSendable = false;
					_verifiedName = PhoneNumber;
					tcs.SetResult(true);
				});
			}
		}

		public ICommand VerifyCodeCommand
		{
			get
			{
				// A code must have been sent and the number left unchanged since. ValidText is
				// sent untrimmed, and success only makes the password fields visible.
				return new Command(async () =>
				{
					if (string.IsNullOrEmpty(_verifiedName))
					{
						await CoreMethods.DisplayAlert("错误", "未发送验证码", "确定");
						return;
					}
					if (_verifiedName != PhoneNumber)
					{
						await CoreMethods.DisplayAlert("错误", "请使用刚刚输入的手机号码", "确定");
						return;
					}

					var result = await RestService.SendRequest(new Dictionary<string, string> {
						{ "account", PhoneNumber },
						{ "code", ValidText }
					}, "account", "check_msg");
					if (result.Code == RequestResultCode.Success)
					{
						IsModifyVisible = true;
					}
					else
					{
						await CoreMethods.DisplayAlert("错误", result.Data.ToString(), "确定");
					}
				});
			}
		}

		public ICommand ConfirmCommand
		{
			get
			{
				return new FreshAwaitCommand(async (obj, tcs) => 
				{
					// Both fields are trimmed and written back. Each must pass CheckPasswordFormat
					// on its own before the two are compared for equality.
					NewPassword = NewPassword.Trim();
					ConfirmNewPassword = ConfirmNewPassword.Trim();

					if (string.IsNullOrEmpty(NewPassword) || !CommonConstant.CheckPasswordFormat(NewPassword))
					{
						await CoreMethods.DisplayAlert("", "新密码格式错误（6-20位字母数字组合）", "确定");
						tcs.SetResult(true);
						return;
					}
					if (string.IsNullOrEmpty(ConfirmNewPassword) || !CommonConstant.CheckPasswordFormat(ConfirmNewPassword))
					{
						await CoreMethods.DisplayAlert("", "确认密码格式错误（6-20位字母数字组合）", "确定");
						tcs.SetResult(true);
						return;
					}

					if (NewPassword == ConfirmNewPassword)
					{
						var result = await RestService.SendRequest(new Dictionary<string, string> {
							{ "role", ((int)RoleType.Teacher).ToString() },
							{ "account", PhoneNumber },
							{ "password", NewPassword }
						}, "account", "reset_password");
						if (result.Code == RequestResultCode.Success)
						{
							await CoreMethods.DisplayAlert("成功", "密码重置成功，请登录", "确定");
							// Completing tcs first frees the command before navigation. Storing
							// the verified number and clearing the saved password prepares the
							// login page for a fresh login.
							tcs.SetResult(true);
							Settings.LastUsername = _verifiedName;
							Settings.LastPassword = string.Empty;
							await CoreMethods.PopPageModel(true, true, true);
						}
						else
						{
							await CoreMethods.DisplayAlert("错误", result.Data.ToString(), "确定");
							tcs.SetResult(true);
						}
					}
					else
					{
						await CoreMethods.DisplayAlert("错误", "两次密码不同，请重新输入", "确定");
						tcs.SetResult(true);
					}
				});
			}
		}

		private void SendCode_OnTimer()
		{
			// The post-decrement tests the old value. Starting from 60, ticks show 59 down to 0,
			// and the next tick sees 0, leaves -1, stops the timer and restores the button, so it
			// runs 61 ticks. The next send resets the counter to 60.
			if (_timerCounter-- > 0)
			{
				SendText = $"{_timerCounter}秒后重新发送";
			}
			else
			{
				_buttonTimer.Stop();
				IsSendable = true;
				SendText = "获取验证码";
			}
		}
	}
}

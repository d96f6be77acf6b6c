/*
 * Backs a feedback form. The user picks a message type, writes text and an optional email, and
 * types a captcha code. Send is enabled only when the typed code equals the captcha text and the
 * message is not empty. The setters ask WPF to recheck that state. Sending posts the message's
 * form body over HTTP, then shows a message box owned by the help window that reports success or
 * failure. On success the fields are cleared and a new captcha is drawn.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using CommonUtils.Captcha;
using EFModelCommon;
using Unity;
using ZipItModel;
using ZipItVM.Implementaion;
using ZipItVM.Implementation;
using ZipItVM.Interfaces;

namespace ZipItVM
{
	public class MessageVM : BaseVM
	{
		/// <summary>
		/// The selected index is cast straight to Message.MessageType, so each label's position
		/// stands for the enum value with that number.
		/// </summary>
		private static string[] _messageTypes = new string[] { "Bug", "Comment" };

		public string[] MessageTypes
		{
			get
			{
				return _messageTypes;
			}
		}

		public int MessageTypeIndex
		{
			get
			{
				return (int)Message.Type;
			}
			set
			{
				Message.Type = (Message.MessageType) value;
			}
		}

		public string MessageText
		{
			get
			{
				return Message.Msg;
			}
			set
			{
				Message.Msg = value;
				OnPropertyChanged( "MessageText" );
				// The text feeds CanSendMessage, so command states are queried again after every
				// edit.
				CommandManager.InvalidateRequerySuggested();
			}
		}

		public string MessageEmail
		{
			get
			{
				return Message.Email;
			}
			set
			{
				Message.Email = value;
                OnPropertyChanged("MessageEmail");
			}
		}

		private Message _message;
		public Message Message
		{
			get
			{
				return _message;
			}

			private set
			{
				_message = value;
			}
		}

		private Captcha _captcha = new Captcha();
		private BitmapImage _captchaImage;
		public BitmapImage CaptchaImage
		{
			get
			{
				return _captchaImage;
			}
			private set
			{
				_captchaImage = value;
                OnPropertyChanged("CaptchaImage");
				// A new image means new captcha text, so Send must be checked again against the
				// code already typed.
				CommandManager.InvalidateRequerySuggested();
			}
		}

		string _code;
		public string Code
		{
			get
			{
				return _code;
			}
			set
			{
				_code = value;
				OnPropertyChanged("Code");
				CommandManager.InvalidateRequerySuggested();
			}
		}

		public MessageVM()
		{
			// Stamps the message with product and revision before any input, and draws the first
			// captcha so CanSendMessage has text to compare against.
			Message = new Message();
			Message.Product = Rev.Product;
			Message.Release = Rev.Revision;
			CaptchaImage = _captcha.GenerateImage();
		}

		#region Commands

		#region Refresh Captcha Command

		RelayCommand _refreshCaptchaCommand;

		public ICommand RefreshCaptchaCommand
		{
			get
			{
				if (_refreshCaptchaCommand == null)
					_refreshCaptchaCommand =
						new RelayCommand(param => RefreshCaptcha());
				return _refreshCaptchaCommand;
			}
		}

        #endregion

        #region Send Command

        RelayCommand _sendCommand;
		
		public ICommand SendCommand
		{
			get
			{
                // Created on the first access. The second lambda decides whether the Send button
                // is enabled.
                if (_sendCommand == null)
                    _sendCommand =
                        new RelayCommand(param => SendMessage(), param => CanSendMessage());
                return _sendCommand;
			}
		}

        #endregion

        #endregion

		#region Private Methods

		private void SendMessage()
		{
			MessageBoxVM mb = new MessageBoxVM();
			mb.OKButtonTitle = "OK";

			// SubmitMessage returns false instead of throwing, so any network error ends in the
			// else branch.
			if (SubmitMessage( Message.BuildHTTPBody() ))
			{
				mb.Title = "Message sent";
				mb.Message = "Your message was successfully sent, thank you for taking the time to let us know about.\n" +
							"We will do our best to address your issues and reply to you as soon as we can.";
				mb.Type = MessageBoxType.Message;

				// Clearing goes through the setters so the form empties on screen. The empty
				// MessageText then keeps Send disabled.
				MessageText = String.Empty;
				MessageEmail = String.Empty;
				Code = String.Empty;

				RefreshCaptcha();
			}
			else
			{
				mb.Title = "Error";
				mb.Message = "Your message was not sent, please check your internet connection or " +
							"contact the developers at ALRINOR";
				mb.Type = MessageBoxType.Error;
			}

			IObjectStorageService service = ServiceLocator.Instance.GetInstance<IObjectStorageService>();
			// GetInstance gives null when no help window is stored, and that null is passed on as
			// the owner.
			IWindow owner = service.GetInstance<IWindow>( SLConstants.HelpWindow );

            IModalDialog view = ServiceLocator.Instance.Container.Resolve<IModalDialog>(SLConstants.MessageBox);
			IModalDialogService serv = ServiceLocator.Instance.GetInstance<IModalDialogService>();

			serv.ShowDialog( view, mb, owner );
		}

		private bool CanSendMessage()
		{
			// String equality is ordinal and case-sensitive, so a typed "ab" does not match a
			// captcha text of "AB".
			return Code == _captcha.Text
						&& !String.IsNullOrEmpty( MessageText );
		}

		private void RefreshCaptcha()
		{
			CaptchaImage = _captcha.GenerateImage();
		}

		private bool SubmitMessage(string formContentArg)
		{
			try
			{
				// ContentLength comes from the UTF-8 byte count, not the character count. For
				// example, "é" is one character but two bytes.
				byte[] formContent = Encoding.UTF8.GetBytes( formContentArg );

				WebRequest req = WebRequest.Create( "http://feedback.example/message" );
				req.Method = "POST";
				req.ContentType = "application/x-www-form-urlencoded";
				req.ContentLength = formContent.Length;

				using (Stream os = req.GetRequestStream())
				{
					os.Write( formContent, 0, formContent.Length );
				}

				using (WebResponse response = req.GetResponse())
				{
					// Only status 200 counts as sent, so another success reply such as 204 still
					// returns false.
					return (((HttpWebResponse) response).StatusCode == HttpStatusCode.OK);
				}
			}
			catch
			{
				// Any exception, from creating the request to reading the response, reports a
				// failure instead of propagating.
				return false;
			}
		}

		#endregion

        #region Private Command Methods

        void _refreshCaptchaCommand_Executed(object sender)
        {
            RefreshCaptcha();
        }

		void _sendCommand_Executed(object sender)
		{
			SendMessage();
		}

		bool _sendCommand_CanExecute(object sender)
		{
			return CanSendMessage();
		}

        #endregion
    }
}

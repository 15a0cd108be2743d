/*
 * WebView subclass with a bindable Uri string property and one string callback. RegisterAction
 * replaces any earlier callback, Cleanup drops it, and InvokeAction calls it only when both the
 * callback and data are non-null.
 */
using System;

using Xamarin.Forms;
using Xamarin.Essentials;


namespace CALLERIA.Lib
{
	public class WebViewEx : WebView
	{
		public static readonly BindableProperty UriProperty =
			BindableProperty.Create(propertyName: "Uri",
				returnType: typeof(string),
				declaringType: typeof(WebViewEx),
				defaultValue: default(string));

		public string Uri
		{
			get { return (string)GetValue(UriProperty); }
			set { SetValue(UriProperty, value); }
		}

		Action<string> action;

		public void RegisterAction(Action<string> callback)
		{
			action = callback;
		}

		public void Cleanup()
		{
			action = null;
		}


		public void InvokeAction(string data)
		{
			if (action == null || data == null)
			{
				return;
			}
			action.Invoke(data);
		}

	}
}

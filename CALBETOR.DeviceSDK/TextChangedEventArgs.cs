/*
 * Carries a text input's index and new string value to subscribers; the value defaults to empty.
 */
using System;

namespace CALBETOR.DeviceSDK
{
	class TextChangedEventArgs : EventArgs
	{
		public int InputIndex { get; private set; }
		public string NewValue { get; private set; }

		public TextChangedEventArgs(int inputIndex = 0, string newValue = "")
		{
			InputIndex = inputIndex;
			NewValue = newValue;
		}
	}
}

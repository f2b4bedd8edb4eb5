/*
 * Carries an analog input's index and new float value to event subscribers; both default to zero.
 */
using System;

namespace CALBETOR.DeviceSDK
{
	class AnalogChangedEventArgs : EventArgs
	{
		public int InputIndex { get; private set; }
		public float NewValue { get; private set; }

		public AnalogChangedEventArgs(int inputIndex = 0, float newValue = 0f)
		{
			InputIndex = inputIndex;
			NewValue = newValue;
		}
	}
}

using System;

namespace CALBETOR.DeviceSDK
{
  /// <summary>
  /// Event arguments for a digital input
  /// </summary>
  public class DigitalChangedEventArgs : EventArgs
  {
    /// <summary>
    /// The index of the input that changed
    /// </summary>
    public int InputIndex { get; private set; }

    /// <summary>
    /// The new value of the input
    /// </summary>
    public bool NewValue { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="DigitalChangedEventArgs"/> class.
    /// </summary>
    /// <param name="inputIndex">Index of the input that has changed</param>
    /// <param name="newValue">The new value of the input.</param>
    public DigitalChangedEventArgs(int inputIndex = 0, bool newValue = false)
    {
      // The default index is 0, so a caller that omits it reports the first input.
      this.InputIndex = inputIndex;
      // A default of false means the event can be raised without saying which way the input moved.
      this.NewValue = newValue;
    }
  }
}

/*
 * Observable zoom with a minimum, a maximum and two settable zoom values.
 */
using System.ComponentModel;

public interface IZoomable : System.ComponentModel.INotifyPropertyChanged {
    // Properties
    float ZoomMax { get; }
    float ZoomMin { get; }
    float Zoom { get; set; }
    float ZoomValue { get; set; }
}

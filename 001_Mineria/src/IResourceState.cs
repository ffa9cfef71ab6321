/// <summary>
/// Observable resource totals: Crystal, Mithril, Gold and Honor can be set, while ResourceLoad and
/// GoldLoad are only read.
/// </summary>
public interface IResourceState : System.ComponentModel.INotifyPropertyChanged {
    // Properties
    long ResourceLoad { get; }
    long GoldLoad { get; }
    long Crystal { get; set; }
    long Mithril { get; set; }
    long Gold { get; set; }
    float Honor { get; set; }
}

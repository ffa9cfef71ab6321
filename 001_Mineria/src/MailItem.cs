/*
 * Holds one mail message, with serialized fields mapped to short JSON names and Transient
 * properties for UI state. Equality and hashing rest on Id alone, Assign copies every serialized
 * field, and CompareTo orders the newest SentTime first. Marking as read and starring go through
 * Player.Current.Mail, and a change is announced only after the store acts. Two shared instances
 * created on first use carry reserved Ids for an empty list and a pending load, and IsPlaceHolder
 * recognizes both.
 */
using System;

using SH.Model;
using SH.Controller;

using Mineria;
using Mineria.GUI;
using Mineria.Data;
using Mineria.Network;

using fastJSON;

public sealed class MailItem : ObservableEntity, IComparable<MailItem>, IAssignable {
    [SerializedName( "ID"  )] public string  Id;
    [SerializedName( "A"   )] public LordInfo Sender;
    [SerializedName( "B"   )] public string  Subject;
    [SerializedName( "C"   )] public string  Body;
    [SerializedName( "D"   )] public DateTime SentTime;
    [SerializedName( "E"   )] public byte    ReadFlags;
    [SerializedName( "F"   )] public byte    Status;

    [Transient] public bool IsSelected {
        get { return k_IsSelected; }
        set {
            _SetProperty<bool>( "IsSelected", ref k_IsSelected, value );
        }
    }

    [Transient] public bool IsPlaceHolder {
        get { return ( Id == "PlaceholderItem" ) || ( Id == "LoadingItem" ); }
    }

    [Transient] public bool IsSent {
        get { return ( Status == 1 ); }
    }

    [Transient] public bool IsRead {
        // Any nonzero ReadFlags value counts as read.
        get { return ( ReadFlags != 0 ); }
        set {
            // Only a change from false to true does anything; setting false is ignored.
            if ( IsRead != value && value == true ) {
                Player.Current.Mail.MarkAsRead( this );
                _NotifyPropertyChanged( "IsRead" );
            }
        }
    }

    [Transient] public bool IsStarred {
        // Starred means ReadFlags equals exactly 8, so a flags value of 9 reads as read but not
        // starred.
        get { return ( ReadFlags == 8 ); }
        set {
            if ( IsStarred != value )
                if ( Player.Current.Mail.TryToggleStar( this, value ) ) {
                    _NotifyPropertyChanged( "IsStarred" );
                }
        }
    }

    public override bool Equals( object a_Other ) {
        MailItem l_Item = a_Other as MailItem;
        if ( l_Item != null ) {
            return ( Id == l_Item.Id );
        }
        // An object that is not a MailItem falls back to the base comparison.
        return base.Equals( a_Other );
    }

    public override int GetHashCode() {
        // An item with a null Id hashes through the base implementation; otherwise two items with
        // the same Id hash alike, which matches Equals.
        return Id == null ? base.GetHashCode() : Id.GetHashCode();
    }

    public int CompareTo( MailItem a_Other ) {
        // Comparing the other item's time against this one reverses the usual order, so a mail
        // sent today sorts before one sent yesterday.
        return a_Other.SentTime.CompareTo( SentTime);
    }

    /// <summary>
    /// A source that is not a MailItem leaves this item unchanged, and selection state is never
    /// copied.
    /// </summary>
    public void Assign( object a_Source ) {
        MailItem l_Other = a_Source as MailItem;
        if ( l_Other != null ) {
            Id         = l_Other.Id;
            Sender     = l_Other.Sender;
            Subject    = l_Other.Subject;
            Body       = l_Other.Body;
            SentTime   = l_Other.SentTime;
            ReadFlags  = l_Other.ReadFlags;
            Status     = l_Other.Status;
        }
    }


    [Transient] public static MailItem EmptyItem {
        get {
            // SentTime is set to DateTime.MinValue, so under CompareTo this item sorts after every
            // real mail.
            if ( MailItem.sm_EmptyItem == null ) {
                MailItem l_Item = new MailItem();
                l_Item.Id        = "PlaceholderItem";
                l_Item.Status    = 4;
                l_Item.SentTime  = DateTime.MinValue;

                MailItem.sm_EmptyItem = l_Item;
            }
            return MailItem.sm_EmptyItem;
        }
    }

    [Transient] public static MailItem LoadingItem {
        get {
            if ( MailItem.sm_LoadingItem == null ) {
                MailItem l_Item = new MailItem();
                l_Item.Id        = "LoadingItem";
                l_Item.Status    = 3;
                l_Item.SentTime  = DateTime.MinValue;

                MailItem.sm_LoadingItem = l_Item;
            }
            return MailItem.sm_LoadingItem;
        }
    }
    
    [Transient] private bool k_IsSelected;

    [Transient] private static MailItem sm_EmptyItem;
    [Transient] private static MailItem sm_LoadingItem;
}

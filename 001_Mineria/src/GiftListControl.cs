/*
 * Shows the current player's friend gifts in a virtualized list bound to an observable copy of
 * Player.Current.Gifts.FriendGift. The copy is rebuilt whenever the gift store raises a change
 * that names FriendGift, and that subscription is removed on dispose. Preparing a cell that holds
 * gift data sends a claim-reward request and routes the reply, on the main thread, to
 * _OnGiftClaimed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Mineria;
using Mineria.Data;
using Mineria.GUI;

using UnityEngine;

using SH.Model;

public sealed partial class GiftListControl : UIControl {
    public GiftListControl( GameObject uiObject, UIScrollView a_ListView ) : base( "FriendGift", uiObject ) {
        m_Gifts = new ObservableList<GiftData>();
        if ( Player.Current.Gifts.FriendGift != null ) {
            m_Gifts.AddRange( Player.Current.Gifts.FriendGift );
        }
        // An empty list gets a single null entry so the view still has one row; _ViewForGiftCell
        // ignores cells whose data is not a GiftData.
        if ( m_Gifts.Count == 0 ) {
            m_Gifts.Add( null );
        }
        m_Ctrl = UIObject.GetChild<VirtualizedListView>( "Container", "FriendGift_list" );
        m_Ctrl.ScrollView = a_ListView;
        m_Ctrl.Panel = a_ListView.GetComponent<UIPanel>();
        m_Ctrl.Data = m_Gifts;
        m_Ctrl.Factory = new ViewFactory( new Callback<GiftListItem>( _ViewForGiftCell ) );
        m_Ctrl.ViewSize = StorageHelper.GetUiSize() - new Vector2( 580, 128 );
        Player.Current.Gifts.PropertyChanged += _OnPropertyChanged;
    }

    protected override void _DisposeInternal() {
        Player.Current.Gifts.PropertyChanged -= _OnPropertyChanged;
        ReferenceUtil.DestroyAndClear( ref m_Ctrl );
        ReferenceUtil.DestroyAndClear( ref m_Gifts );
        base._DisposeInternal();
    }

    private void _OnPropertyChanged( object sender, PropertyChangedEventArgs args ) {
        PropertyNameCollection l_Props = new PropertyNameCollection( args );
        if ( l_Props.Contains( "FriendGift" ) ) {
            // The list is cleared and refilled, not merged, so it always mirrors the store's
            // current FriendGift contents.
            m_Gifts.Clear();
            if ( Player.Current.Gifts.FriendGift != null ) {
                m_Gifts.AddRange( Player.Current.Gifts.FriendGift );
            }
        }
    }

    private void _ViewForGiftCell( GiftListItem a_Cell ) {
        GiftData l_GiftData = a_Cell.Data as GiftData;
        if ( l_GiftData != null ) {
            // The cache snapshot is taken before the request is sent and is handed to the reply
            // handler together with the gift.
            DataCache l_Cache = DataCache.Capture();
            var l_Sender = new RequestSender2();
            var l_Req = new ClaimRewardPayload();
            l_Req.SetId( l_GiftData.ID );
            l_Sender.Send( l_Req ).SetMainThreadHandler( delegate( ClaimRewardResponse a_Resp, Message a_Message ) {
                _OnGiftClaimed( a_Resp, a_Message, l_GiftData, l_Cache );
            } );
        }
    }

    private VirtualizedListView m_Ctrl;
    private ObservableList<GiftData> m_Gifts;
}

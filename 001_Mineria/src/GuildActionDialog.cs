/*
 * Builds a light-dismiss popup with two buttons for acting on one guild member. The first button
 * sends a GuildJoinRequest naming the target and shows a kicked message on success; the second
 * opens the target's public profile. Both buttons close the dialog first. Permission is checked
 * through CheckValidity with the opener's data and 2 at two points: when the first button is
 * drawn, where failure paints it red, and when it is pressed, where failure shows a no-permission
 * message.
 */
using System;
using UnityEngine;

using Mineria;
using Mineria.Data;
using Mineria.Network;
using Mineria.GUI;

using GameHost.GUI.Dialog;

public sealed class GuildActionDialog : DialogBase3 {
    private void _ApplyDemote() {
        CloseDialog();

        // The check runs again at click time, independent of how the button was drawn.
        if (Player.Current.CheckValidity(m_GuildDlgOpener.Data, 2))
        {
            var l_Sender = new RequestSender();
            var l_Req = new GuildJoinRequest();
            l_Req.GuildId = Player.Current.GuildInfo.GuildID;
            l_Req.TargetPlayerID = m_Target.PlayerID;

            l_Sender.Send(l_Req).SetMainThreadHandler(new RequestBase<GuildJoinRequest, GuildResponse>.ResponseHandler(_ManageRequestCompleteHandler));
        }
        else
            MessageBox.Show(ServerErrorCode.ERROR_GUILD_NO_PERMISSION);
    }

    private void _OpenPlayerProfilePopup() {
        CloseDialog();
        m_GuildDlgOpener.ShowPlayerPublicProfile( m_Target );
    }

    /// <summary>
    /// The parent and target are stored before the buttons are built, because _OnPreObject and both
    /// click handlers read them.
    /// </summary>
    protected void _InitializeDialog( Rect a_Frame, Player a_Target, GuildDialog a_Parent ) {
             
        _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;

        _fullScreenEffect = Mineria.GUI.UIDialog.FullScreenEffect.Disabled;

        m_GuildDlgOpener = a_Parent;
        m_Target = a_Target;

        GameObject l_Container =  this.DialogObject;
        
        // button events
        DialogButton[] l_Definitions = new DialogButton[2];
        DialogButton l_Definition = new DialogButton();
        l_Definition.Text = StringTable.Get2( 1990659818 );
        l_Definition.OnClick = new Action( _ApplyDemote );
        l_Definition.OnPrepare = new Callback<GameObject>( _OnPreObject );
        l_Definitions[0] = l_Definition;
        l_Definition = new DialogButton();
        l_Definition.Text = StringTable.Get2( 1990660396 );
        l_Definition.OnClick = new Action( _OpenPlayerProfilePopup );
        l_Definitions[1] = l_Definition;
        // Only the first button has an OnPrepare callback, so only it can be recoloured by the
        // permission check.
        UIWidget[] l_Buttons = DialogBase3.MakeButtons( l_Container, l_Definitions );
        /*      text header     */
        _MakeTextControl( Localization.Get( "GUILD_HEADER_MEMBER_OPTIONS" ) );                 
        _InitializeCustomControl(a_Frame, l_Buttons, 16f,12f,20f,6f, ButtonLayout.Up);          
    }

    /// <summary>
    /// Creates the dialog under the dialog root from the layout path and forwards the frame, target
    /// and parent to initialization.
    /// </summary>
    public static GuildActionDialog Show( Rect a_Frame, Player a_Target, GuildDialog a_Parent ) {
        return Mineria.GUI.UIDialog.CreateDialog<GuildActionDialog>( DialogRoot.GetInstance(), "Guild/GuildManageMemberMenu", a_Frame, a_Target, a_Parent );
    }

    private void _ManageRequestCompleteHandler( GuildResponse response, Message req ) {
	    // Only a successful response shows a message; a failed response produces no output here.
	    if ( BaseResponse.SUCCESS( response ) ) {
		    MessageBox.Show(string.Format(Localization.Get( "GUILD_MEMBER_KICKED" ), m_Target.Name));
	    }
    }

    private void _OnPreObject( GameObject a_Object ) {
        if ( !Player.Current.CheckValidity( m_GuildDlgOpener.Data, 2 ) ) {
            // A player without permission still sees the button, drawn with the red sprite.
            a_Object.GetComponent<UISprite>().spriteName = "Common/CommonButton_Red";
        }
    }

    private GuildDialog m_GuildDlgOpener;
    private Player m_Target;
}

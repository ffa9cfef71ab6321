/*
 * Handles responses to request 704 on the main thread with error display turned off, merging
 * returned chat messages into local logs. Messages for the faction channel go into the world chat
 * log, which is then sorted. Messages for the player's own guild go into the guild log, which is
 * left unsorted. Responses for any other id are dropped, and senders the player has blocked are
 * skipped in both logs.
 */
using System;
using System.Runtime.CompilerServices;

using Mineria.Network;

public sealed class ChatHistoryHandler: RequestBase<ChatHistoryRequest, ChatHistoryResponse> {
	public ChatHistoryHandler() : base( 704, StringTable.Get2( 1990681901 ) ) {
		SetShowErrors( false );
		SetMainThreadHandler( _OnResult );
	}

	private static void _OnResult(ChatHistoryResponse response, Message request) {
		if( response != null && response.Error == null && response.ChatInfo != null ) {
			if( response.GuildOrFactGroupId == Player.Current.FactionChatChannel ) {
				for( int i = 0; i < response.ChatInfo.Length; ++i ) {
					if( !Player.Current.IsUserIdBlocked( response.ChatInfo[i].SenderInfo.UserID ) ) {
						// A message already found by IndexOf is replaced in place rather than
						// added a second time.
						int index = ChatLogs.WorldChat.IndexOf( response.ChatInfo[i] );
						if( index < 0 ) {
							ChatLogs.WorldChat.Add( response.ChatInfo[i] );
						} else {
							ChatLogs.WorldChat[index] = response.ChatInfo[i];
						}
					}
				}
				ChatLogs.WorldChat.Sort();
			} else {
				if( Player.Current.GuildInfo != null && Player.Current.GuildInfo.GuildID == response.GuildOrFactGroupId ) {
					for( int i = 0; i < response.ChatInfo.Length; ++i ) {
						if( !Player.Current.IsUserIdBlocked( response.ChatInfo[i].SenderInfo.UserID ) ) {
							int index = ChatLogs.GuildChatOrigin.IndexOf( response.ChatInfo[i] );
							if( index < 0 ) {
								ChatLogs.GuildChatOrigin.Add( response.ChatInfo[i] );
							} else {
								ChatLogs.GuildChatOrigin[index] = response.ChatInfo[i];
							}
						}
					}
				}
			}
		}
	}
}

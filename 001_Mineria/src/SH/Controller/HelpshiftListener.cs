/*
 * Receives help-session and conversation events as public methods that each take one string, logs
 * every event, and keeps the current player's help counter and relative id in step with them. Both
 * conversation starts and replies send a help request, and a successful reply may replace
 * Player.Current.relativeId. The two notification-count events parse their string into
 * Counts.HelpCount.
 */
using UnityEngine;

namespace SH.Controller {
    public class HelpshiftListener : MonoBehaviour  {
        public void helpshiftSessionBegan( string arg0 ) {
            Debug.Log( "Help session began" );
        }
        public void helpshiftSessionEnded( string arg0 ) {
            Debug.Log( "Help session ended" );
            // Closing the session resets the counter from Telemetry's pending count; the string
            // argument is ignored here.
            Player.Current.Counts.HelpCount = Telemetry.GetPendingCount();
        }
        public void newConversationStarted( string arg0 ) {
            Debug.Log( "New conversation started" );

            _ReportHelpOpen();
        }
        
        public void userRepliedToConversation( string arg0 ) {
            Debug.Log( "User replied to conversation" );

            _ReportHelpOpen();
        }
        public void userCompletedCustomerSatisfactionSurvey( string arg0 ) {
            Debug.Log( "User completed custom satisfaction survey" );
        }
        public void alertToRateAppAction( string arg0 ) {
            Debug.Log( "Rate app action" );
        }

        public void updateMetaData( string arg0 ) {
            Debug.Log( "Updated metadata" );
        }
        public void didReceiveNotificationCount( string arg0 ) {
            Debug.Log( "Received remote notification" );

            _UpdateHelpCount( arg0 );
        }
        public void didReceiveInAppNotificationCount( string arg0 ) {
            Debug.Log( "Received in-app notification" );

            _UpdateHelpCount( arg0 );
        }

        #region Helper methods

        private void _ReportHelpOpen() {
            HelpRequestSender req = new HelpRequestSender();
            // Only a success handler is attached, so a failed send, or a reply without a response
            // body, leaves relativeId as it was.
            req.Send( new Mineria.Network.BaseRequest() ).SetSuccessHandler( (res, s) => {
                if (Mineria.Network.BaseResponse.SUCCESS( res ) && res.response != null) {
                    Player.Current.relativeId = res.response.relativeId;
                }
            } );
        }
        private void _UpdateHelpCount( string count ) {
            if (string.IsNullOrEmpty( count ) == false && Player.Current != null) {
                int value = 0;
                // Text such as "3a" fails TryParse and keeps the previous HelpCount; null or empty
                // text, or no current player, also skip the update.
                if (int.TryParse( count, out value )) {
                    Player.Current.Counts.HelpCount = value;
                }
            }
        }

        #endregion
    }
}

/*
 * Adds test entries to the player's message list and opens the message center view from debug
 * buttons. Each add action calls HomePlayerProfile.Messages.AddNewMessage with fourteen positional
 * arguments, and the two calls differ mainly in message type. The add actions do not open the
 * view; that is left to the third button.
 */
using UnityEngine;
using System.Reflection;

public class DebugSectionMessageCenter : DebugSection 
{

    [DebugAction]
    public System.Action AddLifeReceivedToMessageCenter;
    [DebugAction]
    public System.Action AddExtraLifeRewardToMessageCenter;
    [DebugAction]
    public System.Action ShowMessageCenter;
    
    /// <summary>
    /// Dispatches on the pressed field's name. The case strings must match the declared field
    /// names, and any other field falls through to default with no effect.
    /// </summary>
    public override void OnValueChanged( FieldInfo fieldInfo )
    {
        switch( fieldInfo.Name )
        {
            // Each press adds another message; repeated presses are not deduplicated here.
            case "AddLifeReceivedToMessageCenter":
            {
                // The arguments are positional and must follow AddNewMessage's parameter order.
                // Where neighbouring parameters share a type, a shifted value lands in the wrong
                // slot without a compile error. This entry uses the life-received type and sets a
                // friend name and a phone id, leaving the rest empty, false or zero.
                HomePlayerProfile.Messages.AddNewMessage(MessageData.MessageType.FacebookLifeReceived,  //Message Type
                                                                                                        string.Empty,   //Product ID
                                                                                                        "John Doe", //Friend Name
                                                                                                        string.Empty,   //FB ID
                                                                                                        string.Empty,   //Msisdn
                                                                                                        string.Empty,   //Error message
                                                                                                        false,          //Is ABtest
                                                                                                        false,          //Is Claim Reward 
                                                                                                        0,              //Number 
                                                                                                        string.Empty,   //From
                                                                                                        string.Empty,   //Detail
                                                                                                        string.Empty,   //Code
                                                                                                        0,              //Reward
                                                                                                        "12345678"  ); //Phone id
                break;
            }
            case "AddExtraLifeRewardToMessageCenter":
            {
                // Same shape as the previous call, but with the extra-life type and every text
                // argument empty, so no sender name or phone id is attached.
                HomePlayerProfile.Messages.AddNewMessage( MessageData.MessageType.ExtraLifeReceived,  //Message Type
                                                                                                        string.Empty,   //Product ID
                                                                                                        string.Empty, //Friend Name
                                                                                                        string.Empty,   //FB ID
                                                                                                        string.Empty,   //Msisdn
                                                                                                        string.Empty,   //Error message
                                                                                                        false,          //Is ABtest
                                                                                                        false,          //Is Claim Reward 
                                                                                                        0,              //Number 
                                                                                                        string.Empty,   //From
                                                                                                        string.Empty,   //Detail
                                                                                                        string.Empty,   //Code
                                                                                                        0,              //Reward
                                                                                                        string.Empty  ); //Phone id
                break;
            }
            case "ShowMessageCenter":
            {
                // Opens the view by its string name with null as the second argument; a typo in
                // the name is not caught at compile time.
                ViewManager.Instance.ShowView("MessageCenterPopup", null);
                break;
            }
            default:
                break;
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Inbox view that rebuilds one button per stored message each time it is shown or a message is
/// deleted.
/// </summary>
public class MessageCenterMenu : View
{
    public tk2dUIScrollableArea ScrollableArea;
    public GameObject EmbeddedMessageButtonPrefab;
    public GameObject LifeReceivedMessageButtonPrefab;
    public GameObject SwrveInAppMessageButtonPrefab;
    public GameObject SlushReceivedMessageButtonPrefab;
    public GameObject ExtraLifeMessageButtonPrefab;
    public GameObject ExtraAbilityRefillMessageButtonPrefab;
    public GameObject ExtraWheelSpinMessageButtonPrefab;

    private List<MessageData> _messages = new List<MessageData>();
    private List<GameObject> _messageButtons = new List<GameObject>();

    void OnEnable()
    {
        // Deletion from any button rebuilds the whole list so positions and the unread count stay
        // in step.
        MessageButton.OnMessageDeletion += RefreshMessages;
        // Rebuild on the next show; the handler unsubscribes itself, so each enable triggers at
        // most one rebuild via OnShown.
        OnShown += RefreshMessages;
    }

    void OnDisable()
    {
        MessageButton.OnMessageDeletion -= RefreshMessages;
    }

    // Back from a message read through MessagePopup (a deletion it did not hear while hidden).
    protected override void OnRecoverFocus()
    {
        RefreshMessages();
    }

    void RefreshMessages(View view)
    {
        // Remove first so the one-shot subscription added in OnEnable does not fire again on later
        // shows.
        OnShown -= RefreshMessages;
        RefreshMessages();
    }

    void RefreshMessages()
    {
        _messages.Clear();

        // Old buttons are destroyed before the list is rebuilt, otherwise they would stay parented
        // under the scroll content.
        foreach (GameObject messageButton in _messageButtons)
        {
            Destroy(messageButton);
        }
        _messageButtons.Clear();

        // The list is replaced, not appended to, so the Clear above only drops the previous
        // reference.
        _messages = HomePlayerProfile.Messages.GetMessages();
        int unreadMessages = 0;

        for (int i = 0; i < _messages.Count; i++)
        {
            // Swrve messages with an EndDateTick of zero never expire; slush gifts are dropped
            // while ProgressionGate is false. The && binds tighter than ||, so the two rules are
            // independent.
            if ((MessageData.MessageType)_messages[i].Type == MessageData.MessageType.FromSwrve && _messages[i].EndDateTick != 0 && _messages[i].EndDateTick < DateTime.UtcNow.Ticks ||
                (MessageData.MessageType)_messages[i].Type == MessageData.MessageType.SlushReceived && !HomePlayerProfile.Progression.ProgressionGate)
            {
                // Deleted messages get no button and do not count toward the unread total.
                HomePlayerProfile.Messages.DeleteMessage(_messages[i].Id);
            }
            else
            {
                CreateMessageButton(_messages[i]);

                if (!_messages[i].Read)
                {
                    unreadMessages++;
                }
            }
        }

        // The stored unread count is overwritten with what is actually shown, so expired or gated
        // messages no longer count.
        HomePlayerProfile.Messages.ForceMessageCount(unreadMessages);
        SetButtons();
    }
    /// <summary>
    /// Types not listed in the switch get no button and are silently skipped.
    /// </summary>
    private void CreateMessageButton(MessageData message)
    {
        switch ((MessageData.MessageType)message.Type)
        {
            case MessageData.MessageType.Embedded:
                EmbeddedMessageButton embeddedButton = Instantiate(EmbeddedMessageButtonPrefab).GetComponent<EmbeddedMessageButton>();
                embeddedButton.Id = message.Id;
                string title = SellariaLocalization.Instance.GetValue(message.Title);
                // Titles over 16 chars keep 16 and are padded with dots to 19, e.g. a 25-char
                // title becomes 16 chars plus "...".
                if (title.Length > 16)
                {
                    title = title.Substring(0, 16);
                    title = title.PadRight(19, '.');
                }
                embeddedButton.Title.text = title;
                // The full untruncated title is kept for the reader popup.
                embeddedButton.CompleteTitle = SellariaLocalization.Instance.GetValue(message.Title);
                embeddedButton.Message = SellariaLocalization.Instance.GetValue(message.Message);
                embeddedButton.SetMessageRead(message.Read);
                _messageButtons.Add(embeddedButton.gameObject);
                break;
            case MessageData.MessageType.FacebookLifeReceived:
                LifeReceivedMessageButton lifeButton = Instantiate(LifeReceivedMessageButtonPrefab).GetComponent<LifeReceivedMessageButton>();
                lifeButton.Id = message.Id;
                string fbName = message.ShortText;
                // Names over 20 chars are cut to 20 plus a single dot, 21 chars total.
                if (fbName.Length > 20)
                {
                    fbName = fbName.Substring(0, 20);
                    fbName = fbName.PadRight(21, '.');
                }
                lifeButton.FriendName.text = fbName;
                lifeButton.DownloadFBPicture(message.ImageUrl);
                _messageButtons.Add(lifeButton.gameObject);
                break;
            case MessageData.MessageType.FromSwrve:
                SwrveInAppMessageButton swrveButton = Instantiate(SwrveInAppMessageButtonPrefab).GetComponent<SwrveInAppMessageButton>();
                swrveButton.Id = message.Id;
                string swrveName = message.ShortText;
                // Here the cut keeps the total at 50: 47 chars plus "...".
                if (swrveName.Length > 50)
                {
                    swrveName = swrveName.Substring(0, 47);
                    swrveName = swrveName.PadRight(50, '.');
                }
                swrveButton.ShortText.text = swrveName;
                swrveButton.ActionType = message.ActionType;
                swrveButton.ActionParams = message.ActionParams;
                swrveButton.SpriteIcon.SetSprite(message.SpriteIcon);
                swrveButton.Message = message.Message;
                _messageButtons.Add(swrveButton.gameObject);
                break;
            case MessageData.MessageType.SlushReceived:
                SlushReceivedMessageButton slushButton = Instantiate(SlushReceivedMessageButtonPrefab).GetComponent<SlushReceivedMessageButton>();
                slushButton.Id = message.Id;
                string slushName = message.ShortText;
                if (slushName.Length > 20)
                {
                    slushName = slushName.Substring(0, 20);
                    slushName = slushName.PadRight(21, '.');
                }
                slushButton.FriendName.text = slushName;
                _messageButtons.Add(slushButton.gameObject);
                break;
            case MessageData.MessageType.ExtraLifeReceived:
                ExtraLifeMessageButton extraLifeButton = Instantiate(ExtraLifeMessageButtonPrefab).GetComponent<ExtraLifeMessageButton>();
                extraLifeButton.Id = message.Id;
                _messageButtons.Add(extraLifeButton.gameObject);
                break;
            case MessageData.MessageType.ExtraOhRefillReceived:
                ExtraAbilityRefillMessageButton gravityGizmoButton = Instantiate(ExtraAbilityRefillMessageButtonPrefab).GetComponent<ExtraAbilityRefillMessageButton>();
                gravityGizmoButton.Id = message.Id;
                // Each ability gift reuses the same prefab; only AbilityId and the label differ.
                gravityGizmoButton.AbilityId = "GravityGizmo";
                gravityGizmoButton.ShortText.text = SellariaLocalization.Instance.GetValue("GiftSystem_OhBoovMoveName");
                _messageButtons.Add(gravityGizmoButton.gameObject);
                break;
            case MessageData.MessageType.ExtraTipRefillReceived:
                ExtraAbilityRefillMessageButton musicalMixUpButton = Instantiate(ExtraAbilityRefillMessageButtonPrefab).GetComponent<ExtraAbilityRefillMessageButton>();
                musicalMixUpButton.Id = message.Id;
                musicalMixUpButton.AbilityId = "MusicalMixUp";
                musicalMixUpButton.ShortText.text = SellariaLocalization.Instance.GetValue("GiftSystem_TipBoovMoveName");
                _messageButtons.Add(musicalMixUpButton.gameObject);
                break;
            case MessageData.MessageType.ExtraSmekRefillReceived:
                ExtraAbilityRefillMessageButton shushStickButton = Instantiate(ExtraAbilityRefillMessageButtonPrefab).GetComponent<ExtraAbilityRefillMessageButton>();
                shushStickButton.Id = message.Id;
                shushStickButton.AbilityId = "ShushStick";
                shushStickButton.ShortText.text = SellariaLocalization.Instance.GetValue("GiftSystem_SmekBoovMoveName");
                _messageButtons.Add(shushStickButton.gameObject);
                break;
            case MessageData.MessageType.ExtraLucyRefillReceived:
                ExtraAbilityRefillMessageButton lucyButton = Instantiate(ExtraAbilityRefillMessageButtonPrefab).GetComponent<ExtraAbilityRefillMessageButton>();
                lucyButton.Id = message.Id;
                lucyButton.AbilityId = "TheGiftOfReshuffle";
                lucyButton.ShortText.text = SellariaLocalization.Instance.GetValue("GiftSystem_LucyBoovMoveName");
                _messageButtons.Add(lucyButton.gameObject);
                break;
            case MessageData.MessageType.ExtraPigRefillReceived:
                ExtraAbilityRefillMessageButton pigButton = Instantiate(ExtraAbilityRefillMessageButtonPrefab).GetComponent<ExtraAbilityRefillMessageButton>();
                pigButton.Id = message.Id;
                pigButton.AbilityId = "PigBuffer";
                pigButton.ShortText.text = SellariaLocalization.Instance.GetValue("GiftSystem_PigBoovMoveName");
                _messageButtons.Add(pigButton.gameObject);
                break;
            case MessageData.MessageType.ExtraWheelSpinReceived:
                ExtraWheelSpinMessageButton extraSpinsButton = Instantiate(ExtraWheelSpinMessageButtonPrefab).GetComponent<ExtraWheelSpinMessageButton>();
                extraSpinsButton.Id = message.Id;
                _messageButtons.Add(extraSpinsButton.gameObject);
                break;
        }
    }

    /// <summary>
    /// Stacks buttons 100 units apart in list order, first at 0, next at -100, and so on.
    /// </summary>
    private void SetButtons()
    {
        Transform contentContainer = ScrollableArea.contentContainer.transform;
        for (int i = 0; i < _messageButtons.Count; i++)
        {
            _messageButtons[i].transform.parent = contentContainer;
            _messageButtons[i].transform.localPosition = new UnityEngine.Vector3(0, i * -100, 0);
        }

        // Swiping only when more than five buttons; five fit without scrolling.
        ScrollableArea.allowSwipeScrolling = _messageButtons.Count > 5;
        // Must match the 100-unit spacing above, e.g. 7 buttons give a length of 700.
        ScrollableArea.ContentLength = 100 * _messageButtons.Count;
    }
}

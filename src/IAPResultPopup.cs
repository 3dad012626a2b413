/*
 * Shows the progress and outcome of an in-app purchase as one of several panels. OnShow starts on
 * the purchasing panel, and SetResult swaps to the panel for the result. Close is ignored while
 * the purchasing panel is up unless a cancellation forced it.
 */
using UnityEngine;

public class IAPResultPopup : View
{
	public PurchasesManager.IAPPurchaseResult Result { get; protected set; }

	public GameObject PurchasingPanel;
	public GameObject SuccessPanel;
	public GameObject FailurePanel;
	public GameObject CouldNotDeliverPanel;
	public GameObject DeferredPanel;
	public GameObject CloseButton;

	private bool forceClose;

	protected override void OnShow()
	{
		forceClose = false;
		ActivatePanel(PurchasingPanel);
	}

	public void SetResult(PurchasesManager.IAPPurchaseResult result)
	{
		Result = result;
		switch (result)
		{
			case PurchasesManager.IAPPurchaseResult.Cancellation:
				// This is set before Close so that the purchasing-panel guard in Close lets the
				// cancellation through.
				forceClose = true;
				Close();
				break;
			case PurchasesManager.IAPPurchaseResult.UnsuccessfulDelivery:
				ActivatePanel(CouldNotDeliverPanel);
				break;
			case PurchasesManager.IAPPurchaseResult.SuccessfulDelivery:
				ActivatePanel(SuccessPanel);
				break;
			case PurchasesManager.IAPPurchaseResult.Deferral:
				ActivatePanel(DeferredPanel);
				break;
			case PurchasesManager.IAPPurchaseResult.Failure:
				ActivatePanel(FailurePanel);
				break;
		}
	}

	protected void ActivatePanel(GameObject panel)
	{
		// Only the panel equal to the argument stays active. The close button is hidden only while
		// purchasing.
		PurchasingPanel.SetActive(PurchasingPanel == panel);
		SuccessPanel.SetActive(SuccessPanel == panel);
		FailurePanel.SetActive(FailurePanel == panel);
		DeferredPanel.SetActive(DeferredPanel == panel);
		CouldNotDeliverPanel.SetActive(CouldNotDeliverPanel == panel);
		CloseButton.SetActive(panel != PurchasingPanel);
	}

	protected void ContactUs()
	{
		SupportEmailHelper.OpenSupportEmail();
	}

	public override void Close()
	{
		if (!forceClose && PurchasingPanel.activeSelf)
			return;
		base.Close();
	}
}

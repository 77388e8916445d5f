/*
 * Button handlers read text from InputField components on the assigned GameObjects and forward it
 * to Tenjin, then empty every field. Start connects once at launch. Each handler gets the instance
 * again through getInstance with the same key string.
 */
using UnityEngine;
using UnityEngine.UI;			//to work with Text UI(s)


public class InfoHold : MonoBehaviour {

	public GameObject SendEventPanelText;
	public GameObject ValuePanelName;
	public GameObject ValuePanelValue;
	
	public GameObject TransactionProduct;
	public GameObject TransactionCurrency;
	public GameObject TransactionPrice;
	public GameObject TransactionQuantity;

	void Start ()
	{
		Debug.Log ("Application Started");
		Tenjin instance = Tenjin.getInstance("YOURAPIKEY");
        instance.Connect();
    }

	public void SendEvent()
	{
		string eventName = SendEventPanelText.GetComponent<InputField> ().text;
		Tenjin instance = Tenjin.getInstance("YOURAPIKEY");
        instance.SendEvent(eventName); 
        ClearAll();
	}

	public void SendEventWithValue()
	{
		string eventName = ValuePanelName.GetComponent<InputField> ().text;
		string eventValue = ValuePanelValue.GetComponent<InputField> ().text;
		Tenjin instance = Tenjin.getInstance("YOURAPIKEY");
        instance.SendEvent(eventName, eventValue);
        ClearAll();
    }

	public void Transaction()
	{
		string productName = TransactionProduct.GetComponent<InputField> ().text;
		string currencyCode = TransactionCurrency.GetComponent<InputField> ().text;
		// Int32.Parse and Double.Parse throw on empty or non-numeric text. The exception leaves
		// the method, so no transaction is sent and ClearAll does not run.
		int quantity = System.Int32.Parse(TransactionQuantity.GetComponent<InputField> ().text);
		double price = System.Double.Parse(TransactionPrice.GetComponent<InputField> ().text);

		//TRANSACTION WITHOUT RECEIPTS
		Tenjin instance = Tenjin.getInstance("YOURAPIKEY");
		// This call passes null for the transaction id, the receipt and the signature.
		instance.Transaction(productName, currencyCode, quantity, price, (string)null, (string)null, (string)null);


		//TRANSACTION WITH IOS RECEIPTS
		string transactionId = "mytransactionID";
		string base64TransactionReceipt = "mybase64receipt";	//this would be an ios base64 encoded receipt
		
		// This call passes a transaction id and a receipt, with a null signature. Each Transaction
		// call in this method is a separate send, so one click issues three.
		instance.Transaction(productName, currencyCode, quantity, price, transactionId, base64TransactionReceipt, (string)null);
		
		
		//TRANSACTION WITH ANDROID RECEIPTS
		string androidSignature = "myAndroidSignature";
		string androidReceipt = "myandroidreceipt";

		// This call passes a null transaction id and a receipt paired with a signature.
		instance.Transaction(productName, currencyCode, quantity, price, (string)null, androidReceipt, androidSignature);

        ClearAll();
    }

	/// <summary>
	/// Resets all seven fields whichever handler ran. Every referenced GameObject must carry an
	/// InputField, or GetComponent returns null and the assignment throws.
	/// </summary>
	void ClearAll()
	{
		SendEventPanelText.GetComponent<InputField> ().text = string.Empty;
		ValuePanelName.GetComponent<InputField> ().text = string.Empty;
		ValuePanelValue.GetComponent<InputField> ().text = string.Empty;
		
		TransactionProduct.GetComponent<InputField> ().text = string.Empty;
		TransactionCurrency.GetComponent<InputField> ().text = string.Empty;
		TransactionPrice.GetComponent<InputField> ().text = string.Empty;
		TransactionQuantity.GetComponent<InputField> ().text = string.Empty;
	}

}

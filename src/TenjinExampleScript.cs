/*
 * A MonoBehaviour with an inspector EventName field and two methods that do nothing.
 */
using UnityEngine;

public class TenjinExampleScript : MonoBehaviour {

	public string EventName;
	
	public void setName()
	{
	}

	public void Call() 
	{
	}
}

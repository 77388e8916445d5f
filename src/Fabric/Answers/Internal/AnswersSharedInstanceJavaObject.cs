/*
 * The constructor fetches the Android Answers singleton through JNI. Log then calls a Java method
 * on it by name, passing the event's Java object.
 */
using UnityEngine;


namespace Fabric.Answers.Internal
{
	internal class AnswersSharedInstanceJavaObject
	{
		private AndroidJavaObject javaObject;

		public AnswersSharedInstanceJavaObject()
		{
			var answersJavaClass = new AndroidJavaClass("com.crashlytics.android.answers.Answers");
			javaObject = answersJavaClass.CallStatic<AndroidJavaObject> ("getInstance");
		}

		public void Log(string methodName, AnswersEventInstanceJavaObject eventInstance)
		{
			// methodName must name a Java method on the singleton that accepts the event object,
			// or the JNI call fails.
			javaObject.Call (methodName, eventInstance.javaObject);
		}
	}
}

/*
 * Declares one static, parameterless review-request method with an empty body.
 */
using UnityEngine;

public class NativeReviewRequest
{

	public static void RequestReview()
	{
	}
}

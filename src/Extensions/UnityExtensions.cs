/*
 * Static helpers that extend strings, TimeSpans, numbers, collections, delegates, UI elements and
 * GameObjects used across the game. They cover null-safe string checks, conversions between
 * RectTransform, world and canvas positions, several TimeSpan formatters, random picks, and
 * activation that tolerates nulls. They also cover PlayerPrefs reads, callback triggering and
 * UniRx sampling. No state is shared between methods. Some overloads funnel into one core method:
 * the SetActiveOptimized variants into the GameObject one, Trigger on a list into the Action one,
 * DisableComponents into ForEachComponent, and SampleAsTimer into SampleExceptFirst.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MelleVel.Assets;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace MelleVel.Extensions {
	public static class UnityExtensions {

		#region text ext
		/// <summary>
		/// Null-safe because extension methods are static calls; null and empty both give false.
		/// </summary>
		public static bool HasValue(this string x) {
			return !string.IsNullOrEmpty(x);
		}
		#endregion

		#region Anchor ext
		/// <summary>
		/// Returns the midpoint of the opposite world corners v[0] and v[2], with z forced to 0.
		/// </summary>
		public static Vector3 GetWorldPositionFromRectTransform(this RectTransform UI_Element) {

			// Lets get all the 4 corners's Vector3 data into a 4 size Vector3 array.
			Vector3[] v = new Vector3[4];

			// Fill the array with RectTransform's corners data.
			UI_Element.GetWorldCorners(v);

			// When Unity fills the v array with RectTransform data, the positions are set as shown below.
			// v[1] v[2]
			// v[0] v[3]

			Rect rect = new Rect(v[0].x, v[0].y, v[2].x - v[0].x, v[2].y - v[0].y);
			return new Vector3(rect.x + rect.width * 0.5f, rect.y + rect.height * 0.5f, 0);
		}

		/// <summary>
		/// rect is in the texture's pixel coordinates, and pivot is relative to that rect, so (0.5,
		/// 0.5) is its centre.
		/// </summary>
		public static Sprite CreateSprite(this Texture2D tex2D, Rect rect, Vector2 pivot) {
			return Sprite.Create(tex2D, rect, pivot);
		}
		#endregion

		#region Anchor to World position

		/// <summary>
		/// Needs a camera tagged MainCamera and a Canvas above UI_Element, which only supplies the
		/// canvas size. Example: on a canvas 1920 wide, viewport x 0.75 gives 0.75 * 1920 - 960 =
		/// 480, and viewport (0.5, 0.5) gives (0, 0).
		/// </summary>
		public static Vector2 GetAnchorPositionFromWorld(this Transform WorldObject, RectTransform UI_Element) {

			// First you need the RectTransform component of your canvas.
			RectTransform CanvasRect = UI_Element.GetComponentInParent<Canvas>().GetComponent<RectTransform>();

			// Then you calculate the position of the UI element
			// 0,0 for the canvas is at the center of the screen, whereas WorldToViewPortPoint treats the lower left corner as 0,0. Because of this, you need to subtract the height / width of the canvas * 0.5 to get the correct position.
			Vector2 ViewportPosition = Camera.main.WorldToViewportPoint(WorldObject.transform.position);
			Vector2 WorldObject_ScreenPosition = new Vector2(
			((ViewportPosition.x * CanvasRect.sizeDelta.x) - (CanvasRect.sizeDelta.x * 0.5f)),
			((ViewportPosition.y * CanvasRect.sizeDelta.y) - (CanvasRect.sizeDelta.y * 0.5f)));

			//now you can set the position of the ui element
			return WorldObject_ScreenPosition;
		}

		public static void CenterToItem(this ScrollRect scroll, RectTransform obj) {

			RectTransform scrollRectTransform = scroll.GetComponent<RectTransform>();

			// Starts from anchorMin.y minus the item's anchored y, adds its sibling index as a
			// fraction of the content's child count, and divides by 1000. It then inverts and
			// clamps the value into 0..1, where 1 is the top of the scroll.
			float pos = scrollRectTransform.anchorMin.y - obj.anchoredPosition.y;
			pos += (float) obj.transform.GetSiblingIndex() / scroll.content.transform.childCount;

			pos /= 1000f;

			pos = Mathf.Clamp01(1f - pos);
			scroll.verticalNormalizedPosition = pos;
		}

		/// <summary>
		/// percentage is a 0..1 fraction, because anchors are normalized to the parent; only
		/// anchorMax.x changes, so anchorMin.x keeps the left edge.
		/// </summary>
		public static void SetProgress(this RectTransform transform, float percentage) {

			transform.anchorMax = new Vector2(percentage, transform.anchorMax.y);
		}

		/// <summary>
		/// Days come from TotalDays and the rest from the component fields, so no unit is counted
		/// twice. Zero units are left out, and a zero span gives an empty string. Example: 1d 0h 5m
		/// 30s with ShowSeconds false gives "1d 5m".
		/// </summary>
		public static string ToReadableString(this TimeSpan t, bool ShowSeconds = true) {

			List<string> Readable = new List<string>();

			if (t.TotalDays >= 1) {
				Readable.Add(Math.Floor(t.TotalDays) + "d");
			}
			if (t.Hours > 0) {
				Readable.Add(t.Hours + "h");
			}
			if (t.Minutes > 0) {
				Readable.Add(t.Minutes + "m");
			}
			if (ShowSeconds && t.Seconds > 0) {
				Readable.Add(t.Seconds + "s");
			}

			return string.Join(" ", Readable.ToArray());
		}
#endregion

		#region Time From greatest unit to smallest
		public static string ToReadableString(this TimeSpan t, int Values) {

			// Units run from largest to smallest; zero units are dropped before Take keeps the
			// first Values of them.
			var TimeUnit = new[] {

			new TimeFixValuesParams(){Value = t.Days, Symbol = "d", Group = 10,},
				new TimeFixValuesParams(){Value = t.Hours, Symbol = "h", Group = 20},
				new TimeFixValuesParams(){Value = t.Minutes, Symbol = "m",Group = 30},
				new TimeFixValuesParams(){Value = t.Seconds, Symbol = "s",Group = 40},

			}.Where(x => x.Value > 0).Take(Values);

			if (TimeUnit.Count() >= 2) {

				// Keeps only units within one step of the largest, so a gap cuts off everything
				// after it. Example: for 1d 3h 0m 5s with Values 3, the units d, h and s are
				// taken; MaxGroup is 10 + 10 = 20, so s (Group 40) goes and the result is "1d 3h".
				var MaxGroup = TimeUnit.FirstOrDefault().Group + 10;

				TimeUnit = TimeUnit.Where(x => x.Group <= MaxGroup);
			}

			return string.Join(" ", TimeUnit.Select(x => x.Value + x.Symbol).ToArray());
		}
		#endregion
		#region Time Get readable like (1h 59m 18s)

		/// <summary>
		/// Whole days fold into hours, and minutes and seconds are zero-padded. Example: 1 day 2h
		/// 5m gives "26h 05m".
		/// </summary>
		public static string ToHourMinSecond(this TimeSpan t) {
			List<string> Readable = new List<string>();

			var Hours = t.Hours;

			if (t.TotalDays >= 1) {
				Hours += Mathf.FloorToInt((float) (Math.Floor(t.TotalDays) * 24));
			}

			if (Hours > 0) {
				Readable.Add(Hours + "h");
			}

			if (t.Minutes > 0) {
				Readable.Add(t.Minutes.ToString("00") + "m");
			}

			if (t.Seconds > 0) {
				Readable.Add(t.Seconds.ToString("00") + "s");
			}

			return string.Join(" ", Readable.ToArray());
		}
		/// <summary>
		/// Joins parts with colons and folds days into hours. Minutes appear whenever hours do, and
		/// seconds whenever minutes or seconds are non-zero. Example: 2h 3m 4s gives "2:03:04", and
		/// 5m 3s gives "05:03".
		/// </summary>
		public static string ToDigitalString(this TimeSpan t) {
			List<string> Readable = new List<string>();

			var Hours = t.Hours;

			if (t.TotalDays >= 1) {
				Hours += Mathf.FloorToInt((float) (Math.Floor(t.TotalDays) * 24));
			}

			if (Hours > 0) {
				Readable.Add(Hours.ToString());
			}

			if (t.Minutes > 0 || Hours > 0) {
				Readable.Add(t.Minutes.ToString("00"));
			}

			if (t.Seconds > 0 || t.Minutes > 0) {
				Readable.Add(t.Seconds.ToString("00"));
			}

			return string.Join(":", Readable.ToArray());
		}
		/// <summary>
		/// Hours come from TotalHours, so days are included; 1 day 2h 30m gives "26h 30m", and
		/// minutes and seconds stay unpadded.
		/// </summary>
		public static string ToReadableHoursMaxString(this TimeSpan t) {
			List<string> Readable = new List<string>();
			if (t.TotalHours >= 1) {
				Readable.Add(Math.Floor(t.TotalHours) + "h");
			}
			if (t.Minutes > 0) {
				Readable.Add(t.Minutes + "m");
			}
			if (t.Seconds > 0) {
				Readable.Add(t.Seconds + "s");
			}

			return string.Join(" ", Readable.ToArray());
		}
		#endregion

		#region Math
		/// <summary>
		/// Multiplies init by every element; an empty list returns init unchanged.
		/// </summary>
		public static float Multiple(this List<float> arr, float init) {

			float ret = init;
			arr.ForEach(x => { ret *= x; });

			return ret;
		}

		public static double Multiply(this IEnumerable<double> arr, double Init = 1) {

			double ret = Init;
			foreach (var num in arr) {
				ret *= num;
			}

			return ret;
		}

		/// <summary>
		/// Picks the largest unit that reaches 1 and rounds it with Math.Round, which sends
		/// midpoints to the even number. Example: 90 minutes is 1.5 hours and reads "2 hours", and
		/// 150 minutes (2.5) also reads "2 hours".
		/// </summary>
		public static string ToSingleUnit(this TimeSpan span) {

			var output = Math.Round(span.TotalSeconds) + " seconds";

			if (span.TotalDays >= 1) {

				output = Math.Round(span.TotalDays) + " days";

			} else if (span.TotalHours >= 1) {

				output = Math.Round(span.TotalHours) + " hours";

			} else if (span.TotalMinutes >= 1) {

				output = Math.Round(span.TotalMinutes) + " minutes";
			}

			return output;
		}
		#endregion

		#region Number
		/// <summary>
		/// Uses trial division by every i from 2 to num / 2, with no early exit. Example: 9 has
		/// limit 4, and 3 divides it, so the result is false.
		/// </summary>
		public static bool IsPrimeNumber(this int num) {

			bool result = true;
			int limit = num / 2;
			int i = 0;

			for (i = 2; i <= limit; i++)
				if (num % i == 0)
					result = false;

			return result;
		}

		/// <summary>
		/// This is the main function for "Integer Factorization" 
		/// that will return the number of prime factors on the 
		/// prime factorization list. It will also populate the 'arrResult' 
		/// parameter to be used for displaying the result of 
		/// Integer Factorization later on.
		/// </summary>
		/// <param name="num"></param>
		/// <param name="arrResult"></param>
		/// <returns></returns>
		public static int GetPrimeFactors(int num, out int[] arrResult) {

			int SIZE = 15000;
			int primeNoCounter = 0;
			// Sized to at least num, so it can hold every prime from 2 to num, which the loop
			// below collects.
			int[] arrPrimeNos = new int[Math.Max(SIZE, num)];
			int i = 0;
			int arrResultCounter = 0;

			//Get all the prime numbers from 2 -> num	
			arrResult = new int[SIZE];
			for (i = 2; i <= num; i++) {
				if (IsPrimeNumber(i)) {
					arrPrimeNos[primeNoCounter++] = i;
				}
			}

			// Divides out factors until the remainder is prime, each time using the largest listed
			// prime that divides it, so factors come out largest first. Example: 12 gives [3] and
			// leaves 4, then 4 gives [3, 2] and leaves 2. 2 is prime, so the result holds 3, 2, 2
			// and the method returns 3.
			while (true) {
				if (IsPrimeNumber(num)) {
					arrResult[arrResultCounter++] = num;
					break;
				} else {
					for (i = primeNoCounter - 1; i >= 0; i--) {
						if (num % arrPrimeNos[i] == 0) {
							arrResult[arrResultCounter++] = arrPrimeNos[i];
							num /= arrPrimeNos[i];
							break;
						}
					}
				}
			}

			return arrResultCounter;
		}
		#endregion

		#region Array
		/// <summary>
		/// Range with int bounds excludes the maximum, so any index from 0 to Length - 1 can come
		/// up; an empty array gives default(T).
		/// </summary>
		public static T Random<T>(this T[] Data) {

			if (Data.Length == 0) {
				return default(T);
			}

			var num = UnityEngine.Random.Range(0, Data.Length);

			return Data[num];
		}

		/// <summary>
		/// Makes one pass: each item replaces the current pick with chance weight / (running total
		/// including it), so items end up chosen in proportion to their weights. Example: with
		/// weights 1 then 3, the first is taken, then Range(0, 4) &gt;= 1 replaces it three times
		/// in four. An empty sequence returns default(T).
		/// </summary>
		public static T WeightedRandom<T>(this IEnumerable<T> enumerable, Func<T, int> weightFunc) {
			int totalWeight = 0;
			T selected = default(T);

			foreach (T data in enumerable) {
				int weight = weightFunc.Invoke(data);
				int rand = UnityEngine.Random.Range(0, totalWeight + weight);
				if (rand >= totalWeight)
					selected = data;
				totalWeight += weight;
			}

			return selected;
		}
		#endregion

		/// <summary>
		/// The suffix comes from the last two digits, so 11 to 13 in any hundred take "th": 112
		/// gives "112th" and 122 gives "122nd". Zero is returned with no suffix.
		/// </summary>
		public static string Ordinal(this int number) {
			string numberStr = number.ToString();
			if (number == 0) return numberStr;
			number %= 100;
			if ((number >= 11) && (number <= 13))
				return numberStr + "th";

			switch (number % 10) { case 1: return numberStr + "st"; case 2: return numberStr + "nd"; case 3: return numberStr + "rd"; default: return numberStr + "th"; }
		}
		/// <summary>
		/// Divides, rounds, then multiplies back. Example: 17 to the nearest 5 is 3.4, which rounds
		/// to 3 and gives 15.
		/// </summary>
		public static int RoundToNearest(this int number, int nearest) {
			return ((Mathf.RoundToInt(number / (float) nearest)) * nearest);
		}
		
		/// <summary>
		/// Destroy is deferred to the end of the frame, so the children stay in the hierarchy until
		/// then. Returns the same transform for chaining.
		/// </summary>
		public static Transform RemoveChildren(this Transform transform) {

			foreach (Transform child in transform) {
				UnityEngine.Object.Destroy(child.gameObject);
			}

			return transform;
		}

		/// <summary>
		/// Adds each Secondary entry under Prefix + key + Postfix and skips keys Primary already
		/// has, so existing values win. Example: Prefix "a_" and key "x" add "a_x"; a null
		/// Secondary does nothing.
		/// </summary>
		public static void AddDictionary<T2>(this Dictionary<string, T2> Primary, Dictionary<string, T2> Secondary,
			string Prefix = "", string Postfix = "") {

			if (Secondary == null) {
				return;
			}

			foreach (var item in Secondary) {
				var key = Prefix + item.Key + Postfix;
				if (!Primary.ContainsKey(key)) {
					Primary.Add(key, item.Value);
				}
			}
		}

		#region special
		/// <summary>
		/// A null array gives an empty result, and null entries are skipped; each object's results
		/// are flattened in array order.
		/// </summary>
		public static T[] GetComponentsInChildren<T>(this GameObject[] Collection, bool includeInactive = false) {
			if (Collection == null) {
				return new T[] { };
			}

			return (from x in Collection where x != null select x.GetComponentsInChildren<T>(includeInactive))
				.SelectMany(x => x).ToArray();
		}
		public static void SetActiveOptimized(this Dictionary<GameObject, bool> Statuses) {
			foreach (var item in Statuses) {
				SetActiveOptimized(item.Key, item.Value);
			}
		}
		public static void SetActiveOptimized(this GameObject[] Objects, bool Status) {
			for (int i = 0; i < Objects.Length; i++) {

				if (Objects[i] != null) {
					SetActiveOptimized(Objects[i], Status);
				}
			}
		}

		/// <summary>
		/// SetActive runs only when activeSelf differs from Status. activeSelf ignores parents, so
		/// an object under an inactive parent still counts as active here.
		/// </summary>
		public static void SetActiveOptimized(this GameObject Object, bool Status) {
			if (Object == null) return;

			if (Object.activeSelf != Status) {
				Object.SetActive(Status);
			}
		}

		/// <summary>
		/// Unity's overloaded == also treats destroyed objects as null, so destroyed components
		/// return early.
		/// </summary>
		public static void SetActiveOptimized(this Component Object, bool Status) {

			if (Object == null) return;

			if (Object.gameObject == null) return;

			SetActiveOptimized(Object.gameObject, Status);
		}

		public static void SetActiveOptimized(this Component[] Object, bool Status) {

			if (Object == null) return;

			foreach (var item in Object) {
				if (item != null) {
					SetActiveOptimized(item.gameObject, Status);
				}
			}
		}

		#endregion

		/// <summary>
		/// Any exception from the Version constructor gives null instead. That covers null, a bad
		/// format, or a single part such as "1"; "1.2" parses.
		/// </summary>
		public static Version TryParseVersion(this string startVersion) {
			try {
				return new Version(startVersion);
			}
			catch {
				return null;
			}
		}

		/// <summary>
		/// Which PlayerPrefs getter runs depends on DefaultValue's runtime type. A missing key, a
		/// null default, or a type other than string, float or int returns DefaultValue without
		/// reading storage.
		/// </summary>
		public static T GetPlayerPrefs<T>(string Key, T DefaultValue) {

			if (!PlayerPrefs.HasKey(Key)) {
				return DefaultValue;
			}

			if (DefaultValue is string) {

				return (T) Convert.ChangeType(PlayerPrefs.GetString(Key, Convert.ToString(DefaultValue)),
					typeof(T));
			}

			if (DefaultValue is float) {

				return (T) Convert.ChangeType(PlayerPrefs.GetFloat(Key, Convert.ToSingle(DefaultValue)),
					typeof(T));
			}

			if (DefaultValue is int) {

				return (T) Convert.ChangeType(PlayerPrefs.GetInt(Key, Convert.ToInt32(DefaultValue)), typeof(T));
			}

			return DefaultValue;
		}
		#region Components

		/// <summary>
		/// Includes inactive objects and the object itself. ToArray forces CallBack to run on every
		/// component found, so its side effects happen even if the result is ignored.
		/// </summary>
		public static T[] ForEachComponent<T>(this Transform Object, Func<T, bool> CallBack)
			where T : Behaviour {
			return Object.GetComponentsInChildren<T>(true).Where(x => CallBack(x)).ToArray();
		}

		/// <summary>
		/// Returns only the components this call switched off, so a caller can re-enable exactly
		/// those.
		/// </summary>
		public static T[] DisableComponents<T>(this Transform Object) where T : Behaviour {
			return ForEachComponent<T>(Object, (T Item) => {
				if (Item.enabled) {
					Item.enabled = false;
					return true;
				}

				return false;
			});
		}

		/// <summary>
		/// Disabling applies the shared disable material and sets the alpha of every TextMeshPro
		/// text to 0.75. Enabling clears the material to null and sets the alpha to 1, whatever it
		/// was before. Child Images are included even when inactive.
		/// </summary>
		public static void ChangeStatus(this Button Target, bool Status) {

			var Overlay = Status ? 1f : .75f;
			var Material = Status
				? null
				: AssetResources.Instance.UIDisableMaterial;

			var Images = Target.GetComponentsInChildren<Image>(true);
			var TextElements = Target.GetComponentsInChildren<TextMeshProUGUI>(true);

			Target.image.material = Material;
			Target.interactable = Status;

			foreach (var item in Images) {
				if (item != null) {
					item.material = Material;
				}
			}

			foreach (var item in TextElements) {
				if (item != null) {
					item.color = new Color(item.color.r, item.color.g, item.color.b, Overlay);
				}
			}
		}

		/// <summary>
		/// Range's int maximum is exclusive, so all 36 characters can be drawn; length 0 gives an
		/// empty string.
		/// </summary>
		public static string RandomString(int length) {
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
			return new string(Enumerable.Repeat(chars, length)
				.Select(s => s[UnityEngine.Random.Range(0, s.Length)]).ToArray());
		}

		/// <summary>
		/// The coroutine belongs to Component, so it stops if that behaviour is destroyed or its
		/// object deactivated before the callback runs.
		/// </summary>
		public static void Wait(this MonoBehaviour Component, Action CallBack, float Delay) {
			Component.StartCoroutine(WaitAsync(CallBack, Delay));
		}

		/// <summary>
		/// Waits Delay seconds of scaled game time, then until the end of that frame, before
		/// invoking the callback.
		/// </summary>
		static IEnumerator WaitAsync(Action CallBack, float Delay) {
			yield return new WaitForSeconds(Delay);
			yield return new WaitForEndOfFrame();
			CallBack?.Invoke();
		}


		public static void ForEach<TKey, TValue>(this Dictionary<TKey, TValue> Items, Action<TValue> Action) {

			foreach (var item in Items) {
				Action(item.Value);
			}
		}

		/// <summary>
		/// Each entry goes through the null-checking Action overload, so null entries are skipped.
		/// </summary>
		public static void Trigger(this List<Action> CallBacks) {
			CallBacks.ForEach(c => { c.Trigger(); });
		}

		public static void Trigger(this Action CallBack) {

			if (CallBack != null) {
				CallBack();
			}
		}

		public static void Trigger<T1>(this Action<T1> CallBack, T1 Value1) {

			if (CallBack != null) {
				CallBack(Value1);
			}
		}

		public static void Trigger<T1, T2>(this Action<T1, T2> CallBack, T1 Value1, T2 Value2) {

			if (CallBack != null) {
				CallBack(Value1, Value2);
			}
		}

		public static void Trigger<T1, T2, T3>(this Action<T1, T2, T3> CallBack, T1 Value1, T2 Value2, T3 Value3) {

			if (CallBack != null) {
				CallBack(Value1, Value2, Value3);
			}
		}

		public static void ForEach<T1, T2>(this Dictionary<T1, T2> Container, Action<T1, T2> CallBack) {

			foreach (var item in Container) {
				CallBack(item.Key, item.Value);
			}
		}

		public static Canvas GetParentCanvas(this RectTransform Transform) {

			if (Transform != null) {
				return Transform.GetComponentInParent<Canvas>();
			}

			return null;
		}

		/// <summary>
		/// Returns a snapshot of direct children in sibling order; later reparenting does not
		/// change the list.
		/// </summary>
		public static List<Transform> GetChildren(this Transform Transform) {

			List<Transform> Children = new List<Transform>();

			for (int i = 0; i < Transform.childCount; i++) {
				Children.Add(Transform.GetChild(i));
			}

			return Children;
		}

		/// <summary>
		/// Registers every component with PerformCallBack on one ReversableActionOnComponents built
		/// around RevertCallBack, and hands it back as an IDisposable.
		/// </summary>
		public static IDisposable EachComponent<T1, T2>(this T1[] Components,
			Func<T1, ReversableActionState<T2>> PerformCallBack, Action<T1, T2> RevertCallBack) where T1 : Component {

			var Reversable = new ReversableActionOnComponents<T1, T2>(RevertCallBack);

			foreach (var item in Components) {
				Reversable.Add(item, PerformCallBack);
			}

			return Reversable;
		}

		public static IDisposable EachComponent<T1>(this T1[] Components,
			Func<T1, bool> PerformCallBack, Action<T1> RevertCallBack) where T1 : Component {

			var Reversable = new ReversableActionOnComponents<T1>(RevertCallBack);

			foreach (var item in Components) {
				Reversable.Add(item, PerformCallBack);
			}

			return Reversable;
		}
		#endregion

		/// <summary>
		/// Passes the first value on at once, merged with Sample's latest value per interval;
		/// Sample alone would hold the first value until a tick. Merge subscribes to source once
		/// for each branch.
		/// </summary>
		private static UniRx.IObservable<T> SampleExceptFirst<T>(this UniRx.IObservable<T> source, TimeSpan interval) {
			return Observable.Merge(
				source.First(),
				source.Sample(interval)
			);
		}

		public static UniRx.IObservable<T> SampleAsTimer<T>(this UniRx.IObservable<T> source) {
			return source.SampleExceptFirst(TimeSpan.FromSeconds(1));
		}

		/// <summary>
		/// Returns whether Dispose was called, which is false for a null handle.
		/// </summary>
		public static bool SafeDispose(this IDisposable Disposable) {

			if (Disposable != null) {
				Disposable.Dispose();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Rounds up before converting: 2.1 gives 3 and -2.5 gives -2. Values beyond int range make
		/// Convert.ToInt32 throw OverflowException.
		/// </summary>
		public static int CeilToInt(this double Value) {
			return Convert.ToInt32(Math.Ceiling(Value));
		}

		public static bool IsValidEmail(this string Email) {

			const string MatchEmailPattern = @"^[-!#$%&'*+/0-9=?A-Z^_a-z{|}~](\.?[-!#$%&'*+/0-9=?A-Z^_a-z{|}~])*@[a-zA-Z](-?[a-zA-Z0-9])*(\.[a-zA-Z](-?[a-zA-Z0-9])*)+$";

			var Rex = new Regex(MatchEmailPattern);

			return Rex.IsMatch(Email);
		}

		public static void Clear(this TMP_InputField Inputfield) {
			Inputfield.Select();
			Inputfield.text = string.Empty;
		}

		public static bool IsNullOrEmpty(this string Content) {
			return string.IsNullOrEmpty(Content);
		}

		/// <summary>
		/// Same test as HasValue, and also safe on a null receiver.
		/// </summary>
		public static bool HasContent(this string Content) {
			return !Content.IsNullOrEmpty();
		}

		/// <summary>
		/// One time unit for the Values overload of ToReadableString. Group steps by 10 from days
		/// to seconds, so adjacent units differ by exactly 10.
		/// </summary>
		struct TimeFixValuesParams {
			public int Value;
			public string Symbol;
			public int Group;
		}
	}
}

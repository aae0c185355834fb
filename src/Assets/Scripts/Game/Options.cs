/*
 * Wraps PlayerPrefs keys as typed, named settings with defaults, exposed as static readonly
 * fields. Each parameter reads and writes PlayerPrefs directly on every Value access. The implicit
 * conversion lets a field be used wherever its value type is expected, and Save flushes pending
 * writes to disk.
 */
using UnityEngine;

public static class Options
{
	public static void Save()
	{
		PlayerPrefs.Save();
	}
	
	// [] Options
	public static readonly BoolParam autoSkipCombat = new BoolParam("autoSkipCombat", false);
	public static readonly BoolParam disableAnimation = new BoolParam("disableAnimation", false);
	public static readonly BoolParam lowQuality = new BoolParam("lowQuality", false);
	public static readonly BoolParam staticCameraMode = new BoolParam("staticCameraMode", false);
	public static readonly BoolParam hoverZoomMode = new BoolParam("hoverZoomMode", false);
	public static readonly FloatParam musicVolume = new FloatParam("musicVolume", 0.5f);
	public static readonly FloatParam audioVolume = new FloatParam("audioVolume", 0.8f);
	public static readonly FloatParam zoomSensitivity = new FloatParam("zoomSensitivity", 100f);
	
	// []Types
	public abstract class BaseParam<T>
	{
		public readonly string name;
		public readonly T defaultValue;
		
		/// <summary>
		/// True only once a value has been written under this key; reading Value never creates the
		/// key.
		/// </summary>
		public bool HasValue { get { return PlayerPrefs.HasKey(name); } }
		
		public BaseParam(string name, T defaultValue)
		{
			this.name = name;
			this.defaultValue = defaultValue;
		}
		
		/// <summary>
		/// Lets a parameter stand in for its value, e.g. if(Options.lowQuality) reads the stored
		/// bool.
		/// </summary>
		public static implicit operator T(BaseParam<T> param) { return param.Value; }
		
		public abstract T Value { get; set; }
	}
	
	public class BoolParam : BaseParam<bool>
	{
		public BoolParam(string name, bool defaultValue=false) : base(name, defaultValue) {}
		public override bool Value {
			get {
				// Stored as 1 or 0, with -1 as the missing-key sentinel, so an unset key returns
				// defaultValue and any stored value other than 1 reads as false.
				int val = PlayerPrefs.GetInt(name, -1);
				if(val == -1)
					return defaultValue;
				else
					return val == 1;
			}
			set {
				PlayerPrefs.SetInt(name, value ? 1 : 0);
			}
		}
	}
	public class IntParam : BaseParam<int>
	{
		public IntParam(string name, int defaultValue=0) : base(name, defaultValue) {}
		public override int Value {
			get {
				return PlayerPrefs.GetInt(name,defaultValue);
			}
			set {
				PlayerPrefs.SetInt(name, value);
			}
		}
	}
	public class FloatParam : BaseParam<float>
	{
		public FloatParam(string name, float defaultValue=0) : base(name, defaultValue) {}
		public override float Value {
			get {
				return PlayerPrefs.GetFloat(name,defaultValue);
			}
			set {
				PlayerPrefs.SetFloat(name, value);
			}
		}
	}
	public class StringParam : BaseParam<string>
	{
		public StringParam(string name, string defaultValue="") : base(name, defaultValue) {}
		public override string Value {
			get {
				return PlayerPrefs.GetString(name,defaultValue);
			}
			set {
				PlayerPrefs.SetString(name, value);
			}
		}
	}
}

/*
 * Bundle that also records each value set through it in a hashtable keyed by the property's byte
 * code, so values changed since that table was last replaced can be read separately.
 */
using ExitGames.Client.Photon;
using Assets._Network.Codes;

class DataBundleSender : DataBundle, IDataBundle {

	public Hashtable modified = new Hashtable();

	public DataBundleSender(string id) : base(id) { }

	public override void setValue<T>(Assets._Network.Codes.BundleProperty key, T value) {
		base.setValue<T>(key, value);
		modified[(byte)key] = value;
	}

	public override void setInt(Assets._Network.Codes.BundleProperty key, int value) {
		base.setInt(key, value);
		modified[(byte)key] = value;
	}
	
	public override void setFloat(Assets._Network.Codes.BundleProperty key, float value) {
		base.setFloat(key, value);
		modified[(byte)key] = value;
	}
	
	public override void setVector3(Assets._Network.Codes.BundleProperty key, UnityEngine.Vector3 value) {
		base.setVector3(key, value);
		modified[(byte)key] = value;
	}

	public override void ForceFullResend() {
		// Replaces the change set with a copy of all current data, so the next read holds every
		// property.
		modified = data.CloneAsHashtable();
	}
}

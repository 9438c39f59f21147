/*
 * Exposes three Java interfaces and two static helper classes from the com/github/obvotro/dn
 * package to managed code through JNI. Each invoker wraps a Java object handle. It checks that
 * object against the interface before construction, keeps a global reference to the object's
 * concrete class, and looks up each Java method ID on first use, converting strings in both
 * directions. Each interface method also has a static n_ callback and a lazily built delegate, so
 * Java can call into a managed implementation, with arguments and results turned into JNI handles.
 * The DefaultImpls classes call static Java methods that take the interface object as their first
 * argument, and disposing an invoker releases its class reference.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Github.Obvotro.DN {

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.github.obvotro.dn']/interface[@name='Database']"
	[Register ("com/github/obvotro/dn/Database", DoNotGenerateAcw=true)]
	internal class IDatabaseInvoker : global::Java.Lang.Object, global::Com.Github.Obvotro.DN.IDatabase {
		/// <summary>
		/// Reference to the interface class itself, taken from _members; only Validate uses it, to
		/// test whether a handle's object implements the interface, whereas class_ref holds the
		/// object's own concrete class.
		/// </summary>
		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Global reference to the wrapped object's runtime class, set in the constructor and
		/// released in Dispose; every method ID lookup below resolves against it, so no interface
		/// method may be called after disposal, when it is back to Zero.
		/// </summary>
		IntPtr class_ref;

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Reports the concrete class held in class_ref rather than the interface class, so the
		/// base type works with the actual Java type of this object.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Turns a raw JNI handle into the IDatabase view through the base GetObject; transfer says
		/// whether the caller's reference is handed over or left with the caller, and the new
		/// modifier hides the inherited non-generic GetObject.
		/// </summary>
		public static new global::Com.Github.Obvotro.DN.IDatabase GetObject (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Github.Obvotro.DN.IDatabase> (handle, transfer);
		}

		static IntPtr Validate (IntPtr handle)
		{
			// Runs inside the constructor's base call, so a handle whose object does not implement
			// the interface fails with InvalidCastException, naming the object's real Java class,
			// before any state of this wrapper is set up.
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new global::System.InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
				                                                              JNIEnv.GetClassNameFromInstance (handle), "com.github.obvotro.dn.Database"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// The zero check plus the reset below make Dispose repeatable: a second call sees Zero
			// and skips DeleteGlobalRef instead of releasing the same reference twice.
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IDatabaseInvoker (IntPtr handle, JniHandleOwnership transfer) : base (
				Validate (handle), transfer)
		{
			// GetObjectClass returns a local reference that is only valid in the current JNI
			// frame, so it is promoted to a global reference to outlive the constructor, and the
			// local one is deleted at once so it does not take up a local reference slot.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		/// <summary>
		/// Delegate built once by GetCopyFromAssetsHandler and reused afterwards, so the native
		/// registration for copyFromAssets sees the same delegate each time it asks.
		/// </summary>
		static Delegate cb_copyFromAssets;
		static Delegate GetCopyFromAssetsHandler ()
		{
			if (cb_copyFromAssets == null)
				cb_copyFromAssets = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_CopyFromAssets);
			return cb_copyFromAssets;
		}

		/// <summary>
		/// Entry point for Java calling copyFromAssets on a managed implementation: it finds the
		/// managed object for native__this with DoNotTransfer, because Java still owns that
		/// reference, and forwards the call.
		/// </summary>
		static void n_CopyFromAssets (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Github.Obvotro.DN.IDatabase __this = global::Java.Lang.Object.GetObject<global::Com.Github.Obvotro.DN.IDatabase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.CopyFromAssets ();
		}

		/// <summary>
		/// Cached method ID; Zero means it has not been looked up yet, and the lookup uses the JNI
		/// signature ()V, no arguments and no return value.
		/// </summary>
		IntPtr id_copyFromAssets;
		public void CopyFromAssets ()
		{
			if (id_copyFromAssets == IntPtr.Zero)
				id_copyFromAssets = JNIEnv.GetMethodID (class_ref, "copyFromAssets", "()V");
			JNIEnv.CallVoidMethod  (Handle, id_copyFromAssets);
		}

		static Delegate cb_instance;
		static Delegate GetInstanceHandler ()
		{
			if (cb_instance == null)
				cb_instance = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_Instance);
			return cb_instance;
		}

		/// <summary>
		/// Java calls this to get the database from a managed implementation; ToLocalJniHandle
		/// hands back a fresh local reference to the returned SQLiteDatabase, which Java then owns.
		/// </summary>
		static IntPtr n_Instance (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Github.Obvotro.DN.IDatabase __this = global::Java.Lang.Object.GetObject<global::Com.Github.Obvotro.DN.IDatabase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.Instance ());
		}

		IntPtr id_instance;
		/// <summary>
		/// Calls the Java instance() method, whose signature says it returns an
		/// android.database.sqlite.SQLiteDatabase.
		/// </summary>
		public global::Android.Database.Sqlite.SQLiteDatabase Instance ()
		{
			if (id_instance == IntPtr.Zero)
				id_instance = JNIEnv.GetMethodID (class_ref, "instance", "()Landroid/database/sqlite/SQLiteDatabase;");
			// CallObjectMethod yields a local reference, and TransferLocalRef passes its ownership
			// to GetObject, so the caller of Instance has no JNI reference to release.
			return global::Java.Lang.Object.GetObject<global::Android.Database.Sqlite.SQLiteDatabase> (JNIEnv.CallObjectMethod  (Handle, id_instance), JniHandleOwnership.TransferLocalRef);
		}

		/// <summary>
		/// Maps the Java interface com/github/obvotro/dn/Database to this invoker type.
		/// java_class_ref reads it when accessed, not during static initialisation.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/github/obvotro/dn/Database", typeof (IDatabaseInvoker));
	}

	// Metadata.xml XPath class reference: path="/api/package[@name='com.github.obvotro.dn']/class[@name='DeviceNames.DefaultImpls']"
	[global::Android.Runtime.Register ("com/github/obvotro/dn/DeviceNames$DefaultImpls", DoNotGenerateAcw=true)]
	public sealed class DeviceNamesDefaultImpls : global::Java.Lang.Object {

		/// <summary>
		/// Static class reference for DeviceNames$DefaultImpls; this type has only static Java
		/// methods, so unlike the invokers there is no per-object class to keep.
		/// </summary>
		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// The class is sealed, so the threshold class is always the DefaultImpls class itself,
		/// read straight from _members.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java handle; internal, so only code in this assembly can build one.
		/// </summary>
		internal DeviceNamesDefaultImpls (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.obvotro.dn']/class[@name='DeviceNames.DefaultImpls']/method[@name='currentDeviceName' and count(parameter)=1 and parameter[1][@type='com.github.obvotro.dn.DeviceNames']]"
		[Register ("currentDeviceName", "(Lcom/github/obvotro/dn/DeviceNames;)Ljava/lang/String;", "")]
		public unsafe static string CurrentDeviceName (global::Com.Github.Obvotro.DN.IDeviceNames _this)
		{
			try {
				// One-slot argument buffer on the stack; stackalloc memory ends with the method,
				// which is fine because the Java call completes before returning.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// The cast needs _this to derive from Java.Lang.Object, and a non-Java
				// implementation throws InvalidCastException here; a null _this passes
				// IntPtr.Zero, which Java receives as null.
				__args [0] = new JniArgumentValue (((global::Java.Lang.Object) _this)?.Handle ?? IntPtr.Zero);
				// The key is the Java method name and its JNI signature joined by a dot;
				// StaticMethods uses it to find the static currentDeviceName that takes a
				// DeviceNames argument.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("currentDeviceName.(Lcom/github/obvotro/dn/DeviceNames;)Ljava/lang/String;", __args);
				// The returned local reference is handed to GetString, which converts it to a
				// managed string and takes charge of releasing it.
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps _this reachable until the Java call has finished, so its handle is not
				// freed while Java is still using it.
				GC.KeepAlive (_this);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.obvotro.dn']/class[@name='DeviceNames.DefaultImpls']/method[@name='currentDeviceName' and count(parameter)=2 and parameter[1][@type='com.github.obvotro.dn.DeviceNames'] and parameter[2][@type='java.lang.String']]"
		[Register ("currentDeviceName", "(Lcom/github/obvotro/dn/DeviceNames;Ljava/lang/String;)Ljava/lang/String;", "")]
		public unsafe static string CurrentDeviceName (global::Com.Github.Obvotro.DN.IDeviceNames _this, string fallback)
		{
			// The fallback string becomes a local JNI reference before the try block and is
			// deleted in finally, so it is freed whether the Java call returns or throws.
			IntPtr native_fallback = JNIEnv.NewString (fallback);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (((global::Java.Lang.Object) _this)?.Handle ?? IntPtr.Zero);
				__args [1] = new JniArgumentValue (native_fallback);
				// Selects the two-argument overload by its signature, DeviceNames then String; the
				// order of __args must match that signature.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("currentDeviceName.(Lcom/github/obvotro/dn/DeviceNames;Ljava/lang/String;)Ljava/lang/String;", __args);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_fallback);
				GC.KeepAlive (_this);
			}
		}

		/// <summary>
		/// Binds this type to the Java class DeviceNames$DefaultImpls; class_ref, ThresholdClass
		/// and both static calls all go through it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/github/obvotro/dn/DeviceNames$DefaultImpls", typeof (DeviceNamesDefaultImpls));
	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.github.obvotro.dn']/interface[@name='DeviceNames']"
	[Register ("com/github/obvotro/dn/DeviceNames", DoNotGenerateAcw=true)]
	internal class IDeviceNamesInvoker : global::Java.Lang.Object, global::Com.Github.Obvotro.DN.IDeviceNames {
		/// <summary>
		/// Interface class used by Validate only; the pattern of this invoker is the same as
		/// IDatabaseInvoker, with the device-name methods in place of the database ones.
		/// </summary>
		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Concrete class of the wrapped object, the base for every method ID lookup in this
		/// invoker; it is released and set to Zero in Dispose.
		/// </summary>
		IntPtr class_ref;

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		public static new global::Com.Github.Obvotro.DN.IDeviceNames GetObject (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Github.Obvotro.DN.IDeviceNames> (handle, transfer);
		}

		static IntPtr Validate (IntPtr handle)
		{
			// Rejects handles whose object does not implement DeviceNames, before the base
			// constructor stores the handle.
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new global::System.InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
				                                                              JNIEnv.GetClassNameFromInstance (handle), "com.github.obvotro.dn.DeviceNames"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IDeviceNamesInvoker (IntPtr handle, JniHandleOwnership transfer) : base (
				Validate (handle), transfer)
		{
			// Same promotion as in IDatabaseInvoker: the temporary local class reference becomes
			// global, and the local one is deleted.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate cb_currentDeviceName;
		static Delegate GetCurrentDeviceNameHandler ()
		{
			if (cb_currentDeviceName == null)
				cb_currentDeviceName = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_CurrentDeviceName);
			return cb_currentDeviceName;
		}

		/// <summary>
		/// Java-to-managed path for currentDeviceName(); NewString returns a new local reference to
		/// the managed result, which becomes Java's to use.
		/// </summary>
		static IntPtr n_CurrentDeviceName (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Github.Obvotro.DN.IDeviceNames __this = global::Java.Lang.Object.GetObject<global::Com.Github.Obvotro.DN.IDeviceNames> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.CurrentDeviceName ());
		}

		IntPtr id_currentDeviceName;
		public string CurrentDeviceName ()
		{
			// The method ID is looked up once per invoker, against the object's own class, with
			// signature ()Ljava/lang/String;.
			if (id_currentDeviceName == IntPtr.Zero)
				id_currentDeviceName = JNIEnv.GetMethodID (class_ref, "currentDeviceName", "()Ljava/lang/String;");
			// The resulting string reference is transferred to GetString, which converts it and
			// releases it.
			return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_currentDeviceName), JniHandleOwnership.TransferLocalRef);
		}

		static Delegate cb_currentDeviceName_Ljava_lang_String_;
		static Delegate GetCurrentDeviceName_Ljava_lang_String_Handler ()
		{
			if (cb_currentDeviceName_Ljava_lang_String_ == null)
				cb_currentDeviceName_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_CurrentDeviceName_Ljava_lang_String_);
			return cb_currentDeviceName_Ljava_lang_String_;
		}

		/// <summary>
		/// Java-to-managed path for the one-argument overload; the fallback is read with
		/// DoNotTransfer because native_fallback still belongs to the calling Java frame.
		/// </summary>
		static IntPtr n_CurrentDeviceName_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_fallback)
		{
			global::Com.Github.Obvotro.DN.IDeviceNames __this = global::Java.Lang.Object.GetObject<global::Com.Github.Obvotro.DN.IDeviceNames> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string fallback = JNIEnv.GetString (native_fallback, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.NewString (__this.CurrentDeviceName (fallback));
			return __ret;
		}

		IntPtr id_currentDeviceName_Ljava_lang_String_;
		/// <summary>
		/// Instance path that passes arguments as JValue rather than JniArgumentValue, calling the
		/// Java method on this object instead of a static helper.
		/// </summary>
		public unsafe string CurrentDeviceName (string fallback)
		{
			if (id_currentDeviceName_Ljava_lang_String_ == IntPtr.Zero)
				id_currentDeviceName_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "currentDeviceName", "(Ljava/lang/String;)Ljava/lang/String;");
			// The managed fallback becomes a local reference that must stay valid until
			// CallObjectMethod returns.
			IntPtr native_fallback = JNIEnv.NewString (fallback);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_fallback);
			string __ret = JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_currentDeviceName_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
			// Deleted only after the result has been converted, so the argument was alive for the
			// whole Java call.
			JNIEnv.DeleteLocalRef (native_fallback);
			return __ret;
		}

		static Delegate cb_deviceName_Ljava_lang_String_Ljava_lang_String_;
		static Delegate GetDeviceName_Ljava_lang_String_Ljava_lang_String_Handler ()
		{
			if (cb_deviceName_Ljava_lang_String_Ljava_lang_String_ == null)
				cb_deviceName_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_L) n_DeviceName_Ljava_lang_String_Ljava_lang_String_);
			return cb_deviceName_Ljava_lang_String_Ljava_lang_String_;
		}

		static IntPtr n_DeviceName_Ljava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_model, IntPtr native_fallback)
		{
			global::Com.Github.Obvotro.DN.IDeviceNames __this = global::Java.Lang.Object.GetObject<global::Com.Github.Obvotro.DN.IDeviceNames> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Both strings are read without taking ownership, since Java keeps and frees its own
			// argument references.
			string model = JNIEnv.GetString (native_model, JniHandleOwnership.DoNotTransfer);
			string fallback = JNIEnv.GetString (native_fallback, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.NewString (__this.DeviceName (model, fallback));
			return __ret;
		}

		IntPtr id_deviceName_Ljava_lang_String_Ljava_lang_String_;
		/// <summary>
		/// Passes model then fallback, in the order the signature
		/// (Ljava/lang/String;Ljava/lang/String;) gives, and returns the Java result as a managed
		/// string.
		/// </summary>
		public unsafe string DeviceName (string model, string fallback)
		{
			if (id_deviceName_Ljava_lang_String_Ljava_lang_String_ == IntPtr.Zero)
				id_deviceName_Ljava_lang_String_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "deviceName", "(Ljava/lang/String;Ljava/lang/String;)Ljava/lang/String;");
			// Each argument gets its own local reference; both are deleted after the result is
			// converted.
			IntPtr native_model = JNIEnv.NewString (model);
			IntPtr native_fallback = JNIEnv.NewString (fallback);
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (native_model);
			__args [1] = new JValue (native_fallback);
			string __ret = JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_deviceName_Ljava_lang_String_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
			JNIEnv.DeleteLocalRef (native_model);
			JNIEnv.DeleteLocalRef (native_fallback);
			return __ret;
		}

		/// <summary>
		/// Binds this invoker to the Java interface DeviceNames; java_class_ref and JniPeerMembers
		/// read it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/github/obvotro/dn/DeviceNames", typeof (IDeviceNamesInvoker));
	}

	// Metadata.xml XPath class reference: path="/api/package[@name='com.github.obvotro.dn']/class[@name='DeviceNamesDatabase.DefaultImpls']"
	[global::Android.Runtime.Register ("com/github/obvotro/dn/DeviceNamesDatabase$DefaultImpls", DoNotGenerateAcw=true)]
	public sealed class DeviceNamesDatabaseDefaultImpls : global::Java.Lang.Object {

		/// <summary>
		/// Static class reference for DeviceNamesDatabase$DefaultImpls, read from _members on each
		/// access.
		/// </summary>
		internal static IntPtr class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		internal DeviceNamesDatabaseDefaultImpls (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.obvotro.dn']/class[@name='DeviceNamesDatabase.DefaultImpls']/method[@name='currentDeviceName' and count(parameter)=1 and parameter[1][@type='com.github.obvotro.dn.DeviceNamesDatabase']]"
		[Register ("currentDeviceName", "(Lcom/github/obvotro/dn/DeviceNamesDatabase;)Ljava/lang/String;", "")]
		public unsafe static string CurrentDeviceName (global::Com.Github.Obvotro.DN.IDeviceNamesDatabase _this)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// As in DeviceNamesDefaultImpls: a null _this becomes a Java null, and an
				// implementation not derived from Java.Lang.Object throws InvalidCastException.
				__args [0] = new JniArgumentValue (((global::Java.Lang.Object) _this)?.Handle ?? IntPtr.Zero);
				// Signature key for the static one-argument currentDeviceName that takes a
				// DeviceNamesDatabase.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("currentDeviceName.(Lcom/github/obvotro/dn/DeviceNamesDatabase;)Ljava/lang/String;", __args);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (_this);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.obvotro.dn']/class[@name='DeviceNamesDatabase.DefaultImpls']/method[@name='currentDeviceName' and count(parameter)=2 and parameter[1][@type='com.github.obvotro.dn.DeviceNamesDatabase'] and parameter[2][@type='java.lang.String']]"
		[Register ("currentDeviceName", "(Lcom/github/obvotro/dn/DeviceNamesDatabase;Ljava/lang/String;)Ljava/lang/String;", "")]
		public unsafe static string CurrentDeviceName (global::Com.Github.Obvotro.DN.IDeviceNamesDatabase _this, string fallback)
		{
			// Local reference for fallback, freed in the finally block together with the KeepAlive
			// on _this.
			IntPtr native_fallback = JNIEnv.NewString (fallback);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (((global::Java.Lang.Object) _this)?.Handle ?? IntPtr.Zero);
				__args [1] = new JniArgumentValue (native_fallback);
				// Signature key for the two-argument static overload; __args holds the interface
				// object first, then the fallback string.
				var __rm = _members.StaticMethods.InvokeObjectMethod ("currentDeviceName.(Lcom/github/obvotro/dn/DeviceNamesDatabase;Ljava/lang/String;)Ljava/lang/String;", __args);
				return JNIEnv.GetString (__rm.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_fallback);
				GC.KeepAlive (_this);
			}
		}

		/// <summary>
		/// Binds this type to DeviceNamesDatabase$DefaultImpls for every static method call above.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/github/obvotro/dn/DeviceNamesDatabase$DefaultImpls", typeof (DeviceNamesDatabaseDefaultImpls));
	}

	// Metadata.xml XPath interface reference: path="/api/package[@name='com.github.obvotro.dn']/interface[@name='DeviceNamesDatabase']"
	[Register ("com/github/obvotro/dn/DeviceNamesDatabase", DoNotGenerateAcw=true)]
	internal class IDeviceNamesDatabaseInvoker : global::Java.Lang.Object, global::Com.Github.Obvotro.DN.IDeviceNamesDatabase {
		/// <summary>
		/// Interface class used by Validate for DeviceNamesDatabase; this invoker carries open and
		/// close plus the three device-name methods.
		/// </summary>
		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Concrete Java class of the wrapped object; open, close and the name methods all look up
		/// their IDs against it.
		/// </summary>
		IntPtr class_ref;

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		public static new global::Com.Github.Obvotro.DN.IDeviceNamesDatabase GetObject (IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Github.Obvotro.DN.IDeviceNamesDatabase> (handle, transfer);
		}

		static IntPtr Validate (IntPtr handle)
		{
			// Throws InvalidCastException for a handle whose object is not a DeviceNamesDatabase,
			// before the base constructor runs.
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new global::System.InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
				                                                              JNIEnv.GetClassNameFromInstance (handle), "com.github.obvotro.dn.DeviceNamesDatabase"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IDeviceNamesDatabaseInvoker (IntPtr handle, JniHandleOwnership transfer) : base (
				Validate (handle), transfer)
		{
			// Promotes the object's class to a global reference and frees the temporary local one,
			// as in the other invokers.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			this.class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}

		static Delegate cb_close;
		static Delegate GetCloseHandler ()
		{
			if (cb_close == null)
				cb_close = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_Close);
			return cb_close;
		}

		/// <summary>
		/// Java-to-managed path for close(); the managed object is looked up without taking over
		/// Java's reference.
		/// </summary>
		static void n_Close (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Github.Obvotro.DN.IDeviceNamesDatabase __this = global::Java.Lang.Object.GetObject<global::Com.Github.Obvotro.DN.IDeviceNamesDatabase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Close ();
		}

		IntPtr id_close;
		/// <summary>
		/// Calls the Java close() method, signature ()V; the ID is resolved on the first call and
		/// then reused.
		/// </summary>
		public void Close ()
		{
			if (id_close == IntPtr.Zero)
				id_close = JNIEnv.GetMethodID (class_ref, "close", "()V");
			JNIEnv.CallVoidMethod  (Handle, id_close);
		}

		static Delegate cb_open;
		static Delegate GetOpenHandler ()
		{
			if (cb_open == null)
				cb_open = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_Open);
			return cb_open;
		}

		/// <summary>
		/// Java-to-managed path for open(), handled in the same way as n_Close.
		/// </summary>
		static void n_Open (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Github.Obvotro.DN.IDeviceNamesDatabase __this = global::Java.Lang.Object.GetObject<global::Com.Github.Obvotro.DN.IDeviceNamesDatabase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.Open ();
		}

		IntPtr id_open;
		/// <summary>
		/// Calls the Java open() method, signature ()V; the code itself does not require any order
		/// between Open and Close.
		/// </summary>
		public void Open ()
		{
			if (id_open == IntPtr.Zero)
				id_open = JNIEnv.GetMethodID (class_ref, "open", "()V");
			JNIEnv.CallVoidMethod  (Handle, id_open);
		}

		static Delegate cb_currentDeviceName;
		static Delegate GetCurrentDeviceNameHandler ()
		{
			if (cb_currentDeviceName == null)
				cb_currentDeviceName = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_CurrentDeviceName);
			return cb_currentDeviceName;
		}

		static IntPtr n_CurrentDeviceName (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Github.Obvotro.DN.IDeviceNamesDatabase __this = global::Java.Lang.Object.GetObject<global::Com.Github.Obvotro.DN.IDeviceNamesDatabase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// The callback calls CurrentDeviceName through the IDeviceNames interface on the
			// managed object, and the result comes back to Java as a new string reference.
			return JNIEnv.NewString (((global::Com.Github.Obvotro.DN.IDeviceNames) __this).CurrentDeviceName ());
		}

		IntPtr id_currentDeviceName;
		public string CurrentDeviceName ()
		{
			if (id_currentDeviceName == IntPtr.Zero)
				id_currentDeviceName = JNIEnv.GetMethodID (class_ref, "currentDeviceName", "()Ljava/lang/String;");
			return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_currentDeviceName), JniHandleOwnership.TransferLocalRef);
		}

		static Delegate cb_currentDeviceName_Ljava_lang_String_;
		static Delegate GetCurrentDeviceName_Ljava_lang_String_Handler ()
		{
			if (cb_currentDeviceName_Ljava_lang_String_ == null)
				cb_currentDeviceName_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_CurrentDeviceName_Ljava_lang_String_);
			return cb_currentDeviceName_Ljava_lang_String_;
		}

		static IntPtr n_CurrentDeviceName_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_fallback)
		{
			global::Com.Github.Obvotro.DN.IDeviceNamesDatabase __this = global::Java.Lang.Object.GetObject<global::Com.Github.Obvotro.DN.IDeviceNamesDatabase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string fallback = JNIEnv.GetString (native_fallback, JniHandleOwnership.DoNotTransfer);
			// Same IDeviceNames dispatch for the fallback overload; the fallback is read without
			// taking ownership.
			IntPtr __ret = JNIEnv.NewString (((global::Com.Github.Obvotro.DN.IDeviceNames) __this).CurrentDeviceName (fallback));
			return __ret;
		}

		IntPtr id_currentDeviceName_Ljava_lang_String_;
		/// <summary>
		/// Passes the fallback as a single JValue and deletes its local reference after the result
		/// has been converted.
		/// </summary>
		public unsafe string CurrentDeviceName (string fallback)
		{
			if (id_currentDeviceName_Ljava_lang_String_ == IntPtr.Zero)
				id_currentDeviceName_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "currentDeviceName", "(Ljava/lang/String;)Ljava/lang/String;");
			IntPtr native_fallback = JNIEnv.NewString (fallback);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_fallback);
			string __ret = JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_currentDeviceName_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
			JNIEnv.DeleteLocalRef (native_fallback);
			return __ret;
		}

		static Delegate cb_deviceName_Ljava_lang_String_Ljava_lang_String_;
		static Delegate GetDeviceName_Ljava_lang_String_Ljava_lang_String_Handler ()
		{
			if (cb_deviceName_Ljava_lang_String_Ljava_lang_String_ == null)
				cb_deviceName_Ljava_lang_String_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_L) n_DeviceName_Ljava_lang_String_Ljava_lang_String_);
			return cb_deviceName_Ljava_lang_String_Ljava_lang_String_;
		}

		static IntPtr n_DeviceName_Ljava_lang_String_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_model, IntPtr native_fallback)
		{
			global::Com.Github.Obvotro.DN.IDeviceNamesDatabase __this = global::Java.Lang.Object.GetObject<global::Com.Github.Obvotro.DN.IDeviceNamesDatabase> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string model = JNIEnv.GetString (native_model, JniHandleOwnership.DoNotTransfer);
			string fallback = JNIEnv.GetString (native_fallback, JniHandleOwnership.DoNotTransfer);
			// Forwards model and fallback through the IDeviceNames interface and returns the name
			// to Java as a new local string reference.
			IntPtr __ret = JNIEnv.NewString (((global::Com.Github.Obvotro.DN.IDeviceNames) __this).DeviceName (model, fallback));
			return __ret;
		}

		IntPtr id_deviceName_Ljava_lang_String_Ljava_lang_String_;
		/// <summary>
		/// Looks up deviceName on the wrapped object's class once, then passes model and fallback
		/// in the order the signature gives.
		/// </summary>
		public unsafe string DeviceName (string model, string fallback)
		{
			if (id_deviceName_Ljava_lang_String_Ljava_lang_String_ == IntPtr.Zero)
				id_deviceName_Ljava_lang_String_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "deviceName", "(Ljava/lang/String;Ljava/lang/String;)Ljava/lang/String;");
			IntPtr native_model = JNIEnv.NewString (model);
			IntPtr native_fallback = JNIEnv.NewString (fallback);
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (native_model);
			__args [1] = new JValue (native_fallback);
			string __ret = JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_deviceName_Ljava_lang_String_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
			JNIEnv.DeleteLocalRef (native_model);
			JNIEnv.DeleteLocalRef (native_fallback);
			return __ret;
		}

		/// <summary>
		/// Binds this invoker to the Java interface DeviceNamesDatabase.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/github/obvotro/dn/DeviceNamesDatabase", typeof (IDeviceNamesDatabaseInvoker));
	}
}

/// <summary>
/// Delegate shape for native callbacks that take the JNI environment, the receiver and two object
/// handles and return an object handle; the deviceName handlers above create their delegates with
/// it.
/// </summary>
internal delegate IntPtr _JniMarshal_PPLL_L (IntPtr jnienv, IntPtr klass, IntPtr p0, IntPtr p1);

/*
 * Checks at run time that the executing assembly carries an expected public key token and a valid
 * strong-name signature, and throws an Exception with a descriptive message when either check
 * fails. Verify chooses the path: on CLR 4 or later outside Mono it uses NativeVerifier, which
 * reaches the strong-name validator through the CLR hosting COM interfaces; otherwise
 * VerifyWithFallback calls StrongNameSignatureVerificationEx in mscoree.dll directly. Both paths
 * compare the token bytes first, then skip the signature check when the assembly has no file
 * location. Success is signalled only by the absence of an exception.
 */
namespace Numerics {
    using System;
    using System.Security;
    using System.Reflection;
    using System.Reflection.Emit;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    sealed class StrongNameVerifier {
        /// <summary>
        /// Both flags are marshaled as one-byte booleans; the last one receives whether a
        /// verification actually took place.
        /// </summary>
        [DllImport("mscoree.dll", CharSet=CharSet.Unicode)]
        extern static internal bool StrongNameSignatureVerificationEx(string filePath, [MarshalAs(UnmanagedType.U1)] bool forceVerification, [MarshalAs(UnmanagedType.U1)] ref bool wasVerified);

		/// <summary>
		/// Mono exposes a Mono.Runtime type, so finding that type by name identifies the Mono
		/// runtime.
		/// </summary>
		private static bool IsMonoRuntime() {
            return Type.GetType("Mono.Runtime") != null;
        }

		static internal void Verify() {
			// The expected token in Base64, compared byte by byte against the executing assembly's
			// token before the signature is checked.
			string publicKeyToken = @"JPI2ysdP1Ps=";
			// Environment.Version reports the CLR version, so Major is 4 on any .NET Framework 4.x
			// runtime.
			if (Environment.Version.Major >= 4 && !IsMonoRuntime()) {
				// .NET 4 or later use alternative COM API
				NativeVerifier.VerifyWithNativeApi(publicKeyToken);
			}
			else {
				VerifyWithFallback(publicKeyToken);
			}
		}

		/// <summary>
		/// Throws on failure and returns normally on success; exceptions raised inside the try are
		/// captured in exp and folded into one final message.
		/// </summary>
		static internal void VerifyWithFallback(string publicKeyToken) {
			Exception exp = null;
			bool verificationDone = false;
			try {
				// compare public key
				if (publicKeyToken != null && publicKeyToken.Length > 0) {
					byte[] assemblyNameData = Convert.FromBase64String(publicKeyToken);
					if (assemblyNameData != null) {
						byte[] publicToken = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
						// The loop compares only as many bytes as the expected token holds; if the
						// assembly's token is shorter, the indexer throws and the catch below
						// records a failure.
						for (int i = 0; i < assemblyNameData.Length; i++) {
							if (assemblyNameData[i] != publicToken[i]) {
								throw new Exception("Public key mistmatch");
							}
						}
					}
				}

				// verify signature via API
				bool verified = false;
				string assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
				// Assemblies with no file path, such as those loaded from a byte array, have no
				// file to check, so the signature step counts as passed.
				if (assemblyLocation == null || assemblyLocation.Length == 0) {
					verificationDone  = true; // skipped (no file location)
				}
				else {
					// Passing true forces the check, and both the return value and wasVerified
					// must be true for success.
					bool verifyResult = StrongNameSignatureVerificationEx(assemblyLocation, true, ref verified);
					verificationDone = verified && verifyResult;
					if (!verificationDone) {
						throw new Exception(string.Format("Verification via API failed. Verified = {0}, Return={1}, Location={2}",verified,verifyResult,assemblyLocation));
					}
				}
			}
			catch (DllNotFoundException) {
				// Only the P/Invoke can raise this, so the token comparison has already passed;
				// when mscoree.dll cannot be loaded, the whole check counts as passed.
				verificationDone = true;
			}
			catch (Exception ex) {
				exp = ex;
			}

			// Every path that did not set verificationDone ends here, including caught exceptions,
			// with a message naming the assembly plus the underlying exception's message and type.
			if (!verificationDone) {
				string msg = @"Strong name validation for the assembly '" + Assembly.GetExecutingAssembly().GetName().Name + @"'  failed. Assembly not strong-named or is tampered. ";
				if (exp != null) {
					msg += exp.Message + " (" + exp.GetType().FullName + ")";
				}

				throw new Exception(msg);
			}
		}

        /// <summary>
        /// Verifies through the CLR 4 hosting API: CLRCreateInstance yields a metahost, the
        /// metahost yields runtime info for the running CLR version, and that yields the
        /// strong-name validator whose VerifyStrongNameSignature does the check.
        /// </summary>
        sealed class NativeVerifier {
			[DllImport("mscoree.dll")]
			static extern private int CLRCreateInstance(ref Guid clsid, ref Guid riid, ref IntPtr ppInterface);
			/// <summary>
			/// These ids are passed by ref to the COM calls, which need variables, so they are
			/// static fields.
			/// </summary>
			static Guid StrongNameClsid = new Guid(0xB79B0ACD, 0xF5CD, 0x409b, 0xB5, 0xA5, 0xA1, 0x62, 0x44, 0x61, 0x0B, 0x92);
			static Guid StrongNameIid = new Guid(0x9FD93CCF, 0x3280, 0x4391, 0xB3, 0xA9, 0x96, 0xE1, 0xCD, 0xE7, 0x7C, 0x8D);
			static Guid MetaHostClsid = new Guid(0x9280188D, 0x0E8E, 0x4867, 0xB3, 0x0C, 0x7F, 0xA8, 0x38, 0x84, 0xE8, 0xDE);
			static Guid MetaHostIid = new Guid(0xD332DB9E, 0xB9B3, 0x4125, 0x82, 0x07, 0xA1, 0x48, 0x84, 0xF5, 0x32, 0x16);
			static Guid RuntimeInfoIid = new Guid(0xBD39D1D2, 0xBA2F, 0x486a, 0x89, 0xB0, 0xB4, 0xB0, 0xCB, 0x46, 0x68, 0x91);
			
			/// <summary>
			/// Follows the same steps as VerifyWithFallback but has no DllNotFoundException case,
			/// so a missing mscoree.dll or any COM failure ends in the thrown exception; the
			/// message also leaves out the exception type.
			/// </summary>
			static internal void VerifyWithNativeApi(string publicKeyToken) {
				bool verificationDone = false;
				Exception exp = null;
				try {
					// compare public key
					if (publicKeyToken != null && publicKeyToken.Length > 0) {
						byte[] assemblyNameData = Convert.FromBase64String(publicKeyToken);
						if (assemblyNameData != null) {
							byte[] publicToken = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();
							for (int i = 0; i < assemblyNameData.Length; i++) {
								if (assemblyNameData[i] != publicToken[i]) {
									throw new Exception("Public Key mistmatch");
								}
							}
						}
					}

					// verify signature via API
					string assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
					if (assemblyLocation == null || assemblyLocation.Length == 0) {
						verificationDone  = true; // skipped (no file location)
					}
					else {
						// VerifyFileSignature returns false both for any failed step in the
						// hosting chain and for a file that did not verify.
						verificationDone = VerifyFileSignature(assemblyLocation);
						if (!verificationDone) {
							throw new Exception("Verification via API failed.");
						}
					}
				}
				catch (Exception ex) {
					exp = ex;
				}

				if (!verificationDone) {
					string msg = @"Strong name validation for the assembly '" + Assembly.GetExecutingAssembly().GetName().Name + @"'  failed. Assembly not strong-named or is tampered. ";
					if (exp != null) {
						msg += exp.Message;
					}

					throw new Exception(msg);
				}
			}

			/// <summary>
			/// Walks the hosting chain and stops with false at the first nonzero HRESULT or null
			/// pointer; it returns true only when the validator returns zero and sets the verified
			/// byte.
			/// </summary>
			static bool VerifyFileSignature(string filePath) {
				IMetaHost metaHost = null;
				IRuntimeInfo runtimeInfo = null;
				IStrongNameValidator strongName = null;
				try {
					IntPtr pointer = IntPtr.Zero;
					int hr = CLRCreateInstance(ref MetaHostClsid, ref MetaHostIid, ref pointer);
					if (hr == 0 && pointer != IntPtr.Zero) {
						// The runtime-callable wrapper holds its own reference, so the raw
						// pointer's reference is released at once, and the wrapper itself is
						// released in finally.
						metaHost = Marshal.GetObjectForIUnknown(pointer) as IMetaHost;

						Marshal.Release(pointer);
						string version = System.Environment.Version.ToString();
						// Drops the revision to build the runtime name GetRuntime expects, so
						// Environment.Version 4.0.30319.42000 becomes "v4.0.30319".
						version = @"v" + version.Substring(0, version.LastIndexOf(@"."));
						pointer = IntPtr.Zero;
						hr = metaHost.GetRuntime(version, ref RuntimeInfoIid, out pointer);
						if (hr == 0 && pointer != IntPtr.Zero) {
							runtimeInfo = Marshal.GetObjectForIUnknown(pointer) as IRuntimeInfo;
							Marshal.Release(pointer);
							pointer = IntPtr.Zero;
							hr = runtimeInfo.GetInterface(ref StrongNameClsid, ref StrongNameIid, ref pointer);
							if (hr == 0 && pointer != IntPtr.Zero) {
								strongName = Marshal.GetObjectForIUnknown(pointer) as IStrongNameValidator;
								Marshal.Release(pointer);
								byte verified = 0;
								// Passing 1 forces verification; verified becomes nonzero only
								// when the signature checks out.
								hr = strongName.VerifyStrongNameSignature(filePath, 1, ref verified);
								return hr == 0 && verified != 0;
							}
						}
					}
				}
				finally {
					// Wrappers are released in reverse order of creation, and the null checks
					// cover a chain that stopped early.
					if (strongName != null) {
						Marshal.ReleaseComObject(strongName);
						strongName = null;
					}
					if (runtimeInfo != null) {
						Marshal.ReleaseComObject(runtimeInfo);
						runtimeInfo = null;
					}
					if (metaHost != null) {
						Marshal.ReleaseComObject(metaHost);
						metaHost = null;
					}
				}
				// Reached when a step in the chain failed without throwing.
				return false;
			}

			/// <summary>
			/// COM calls IUnknown-based interfaces by vtable slot, so member order must match the
			/// native interface; GetRuntime is the only member called.
			/// </summary>
			[ComImport]
			[Guid(@"D332DB9E-B9B3-4125-8207-A14884F53216")]
			[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
			private interface IMetaHost {
				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int GetRuntime([MarshalAs(UnmanagedType.LPWStr), In] String version, [In] ref Guid riid, out IntPtr runtime);

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int GetVersionFromFile([MarshalAs(UnmanagedType.LPWStr), In] String filePath, [MarshalAs(UnmanagedType.LPWStr), In, Out] System.Text.StringBuilder buffer, [In, Out] ref uint bufferLength);

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int MetaHostReserved01();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int MetaHostReserved02();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int MetaHostReserved03();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int MetaHostReserved04();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int MetaHostReserved05();
			}

			/// <summary>
			/// The twenty reserved methods fill the slots ahead of VerifyStrongNameSignature so it
			/// lands at the native method's position; removing or reordering any of them would call
			/// a different method.
			/// </summary>
			[ComImport]
			[Guid(@"9FD93CCF-3280-4391-B3A9-96E1CDE77C8D")]
			[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
			private interface IStrongNameValidator {
				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved01();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved02();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved03();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved04();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved05();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved06();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved07();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved08();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved09();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved10();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved11();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved12();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved13();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved14();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved15();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved16();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved17();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved18();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved19();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved20();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int VerifyStrongNameSignature([MarshalAs(UnmanagedType.LPWStr), In] String filePath, [MarshalAs(UnmanagedType.U1), In] byte forceVerification, [MarshalAs(UnmanagedType.U1)] ref byte wasVerified);

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved21();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved22();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved23();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeInfoReserved24();
			}

			/// <summary>
			/// Six reserved slots come before GetInterface for the same slot-order reason, and
			/// GetInterface is the only member called.
			/// </summary>
			[ComImport]
			[Guid(@"BD39D1D2-BA2F-486a-89B0-B4B0CB466891")]
			[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
			private interface IRuntimeInfo {
				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeHostReserved01();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeHostReserved02();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeHostReserved03();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeHostReserved04();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeHostReserved05();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeHostReserved06();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int GetInterface([In] ref Guid clsid, [In] ref Guid riid, ref IntPtr ppUnk);

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeHostReserved07();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeHostReserved08();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeHostReserved09();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeHostReserved10();

				[MethodImplAttribute(MethodImplOptions.PreserveSig)]
				int RuntimeHostReserved11();
			}
		}		
	}
}

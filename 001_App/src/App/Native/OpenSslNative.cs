/*
 * Wraps OpenSSL and pthread calls to build server TLS contexts and drive per-connection sessions.
 * CreateServerContext makes a context from PEM certificate and key files, narrows its protocol
 * versions and ciphers, and records it in a shared host-name map. During each handshake,
 * ServerNameCallback reads that map and moves the session onto the context registered for the
 * requested name. lastContext holds the default context and follows re-registrations; a context
 * dropped from the map is freed once no host maps to it. Sessions are then peeked, read and shut
 * down through thin wrappers, and OpenSSL's error queue is turned into text for exceptions.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.IO;

using Mono.Unix;
using Mono.Unix.Native;

using App.Resources;
using Hashing;

namespace App.Native {
    [ComVisible(false)]
    internal static class OpenSslNative {

        /// <summary>
        /// Maps each registered host name to its context. One context may appear under several
        /// names, and the map is shared across calls to CreateServerContext, so a replaced context
        /// is freed only when its last name is reassigned.
        /// </summary>
        private static ConcurrentDictionary<string, IntPtr> contexts = new ConcurrentDictionary<string, IntPtr>();

        /// <summary>
        /// Keys handed back by GetTemporaryRsaKey for the three matching lengths; any other length
        /// gets a freshly generated key instead.
        /// </summary>
        private static IntPtr rsaKey512 = IntPtr.Zero, rsaKey1024 = IntPtr.Zero, rsaKey2048 = IntPtr.Zero;

        /// <summary>
        /// Default context. It is set to the first context registered when none is set, or to a
        /// context registered under a fixed host name, and it moves to the replacement when the
        /// default's host is registered again.
        /// </summary>
        internal static IntPtr lastContext = IntPtr.Zero;

        /// <summary>
        /// One unmanaged pthread mutex per OpenSSL lock index, filled by InitializeLocking;
        /// LockingCallback indexes it directly with the number OpenSSL passes.
        /// </summary>
        private static IntPtr[] mutexes;

        /// <summary>
        /// Public exponent passed to RSA_generate_key for temporary keys.
        /// </summary>
        private const int RsaExponent = 65537;

        private const string LibC = "libc";

        private const string LibSsl = "libssl";

        /// <summary>
        /// Values for the mode argument of SSL_CTX_set_verify; they are bit flags that can be
        /// combined.
        /// </summary>
        private const int SslVerifyNone = 0;

        private const int SslVerifyPeer = 1;

        private const int SslVerifyFailIfNoPeerCert = 2;

        private const int SslVerifyClientOnce = 4;

        /// <summary>
        /// These delegates live in static fields so the garbage collector cannot reclaim them while
        /// OpenSSL holds the function pointers marshalled from them. A delegate created inline at
        /// the call site could be collected and leave native code calling a released thunk.
        /// </summary>
        private static readonly Func<IntPtr, int, int, IntPtr> tmpRsaCallback = GetTemporaryRsaKey;

        private static readonly Func<IntPtr, IntPtr, IntPtr, SniResult> serverNameCallback = ServerNameCallback;

        private static readonly Func<UIntPtr> threadIdCallback = PthreadSelf;

        private static readonly Action<int, int, IntPtr, int> lockingCallback = LockingCallback;

        #region Imports

        [DllImport(LibC, EntryPoint = "pthread_mutex_init", SetLastError = true)]
        private static extern int PthreadMutexInit(IntPtr mutex, IntPtr attributes);

        /// <summary>
        /// SuppressUnmanagedCodeSecurity skips the per-call security stack walk on these paths,
        /// which run for every lock and unlock.
        /// </summary>
        [DllImport(LibC, EntryPoint = "pthread_mutex_lock", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int PthreadMutexLock(IntPtr mutex);

        [DllImport(LibC, EntryPoint = "pthread_mutex_unlock", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        private static extern int PthreadMutexUnlock(IntPtr mutex);

        [DllImport(LibC, EntryPoint = "pthread_mutex_destroy", SetLastError = true)]
        private static extern int PthreadMutexDestroy(IntPtr mutex);

        [DllImport(LibSsl, EntryPoint = "SSL_CTX_set_cipher_list", SetLastError = true)]
        public static extern int SslCtxSetCipherList(IntPtr context, [MarshalAs(UnmanagedType.LPStr)]string cipherList);

        [DllImport(LibSsl, EntryPoint = "SSL_set_cipher_list", SetLastError = true)]
        public static extern int SslSetCipherList(IntPtr ssl, [MarshalAs(UnmanagedType.LPStr)]string cipherList);

        [DllImport(LibSsl, EntryPoint = "SSL_CTX_set_tmp_rsa_callback", SetLastError = true)]
        public static extern void SslCtxSetTmpRsaCallback(IntPtr context, [MarshalAs(UnmanagedType.FunctionPtr)]Func<IntPtr, int, int, IntPtr> callback);

        /// <summary>
        /// The progress callback and its argument may be null; the exponent travels as a
        /// pointer-sized integer.
        /// </summary>
        [DllImport("libcrypto", EntryPoint = "RSA_generate_key", SetLastError = true)]
        public static extern unsafe IntPtr RsaGenerateKey(int bits, IntPtr exponent, void* callback, void* callbackArgument);

        [DllImport(LibSsl, EntryPoint = "OPENSSL_init_ssl", SetLastError = true)]
        public static extern int OpenSslInitSsl(ulong options, IntPtr settings);

        [DllImport(LibSsl, EntryPoint = "TLSv1_server_method", SetLastError = true)]
        public static extern IntPtr Tlsv1ServerMethod();

        [DllImport(LibSsl, EntryPoint = "TLSv1_1_server_method", SetLastError = true)]
        public static extern IntPtr Tlsv11ServerMethod();

        [DllImport(LibSsl, EntryPoint = "TLSv1_2_server_method", SetLastError = true)]
        public static extern IntPtr Tlsv12ServerMethod();

        [DllImport(LibSsl, EntryPoint = "SSLv3_server_method", SetLastError = true)]
        public static extern IntPtr Sslv3ServerMethod();

        /// <summary>
        /// Binds TLS_server_method, the version-flexible method; ConfigureProtocols then narrows
        /// the allowed versions with option bits.
        /// </summary>
        [DllImport(LibSsl, EntryPoint = "TLS_server_method", SetLastError = true)]
        public static extern IntPtr Sslv23ServerMethod();

        [DllImport(LibSsl, EntryPoint = "SSL_CTX_new", SetLastError = true)]
        public static extern IntPtr SslCtxNew(IntPtr method);

        [DllImport(LibSsl, EntryPoint = "SSL_CTX_free", SetLastError = true)]
        public static extern void SslCtxFree(IntPtr context);

        /// <summary>
        /// Two overloads bind the same entry point. One takes a raw pointer to a NUL-terminated
        /// path; the other marshals a managed string as an ANSI C string.
        /// </summary>
        [DllImport(LibSsl, EntryPoint = "SSL_CTX_use_certificate_file", SetLastError = true)]
        public static extern unsafe int SslCtxUseCertificateFilePointer(IntPtr context, void* file, SslFileType type);

        [DllImport(LibSsl, EntryPoint = "SSL_CTX_use_certificate_file", SetLastError = true)]
        public static extern int SslCtxUseCertificateFile(IntPtr context, [MarshalAs(UnmanagedType.LPStr)]string file, SslFileType type);

        /// <summary>
        /// File formats for the certificate and key loaders; Pem and Asn1 match OpenSSL's
        /// SSL_FILETYPE values.
        /// </summary>
        public enum SslFileType : int {
            Pem = 1,
            Asn1 = 2,
            Extra = 4
        }

        [DllImport(LibSsl, EntryPoint = "SSL_CTX_use_PrivateKey_file", SetLastError = true)]
        public static extern unsafe int SslCtxUsePrivateKeyFilePointer(IntPtr context, void* file, SslFileType type);

        [DllImport(LibSsl, EntryPoint = "SSL_CTX_use_PrivateKey_file", SetLastError = true)]
        public static extern int SslCtxUsePrivateKeyFile(IntPtr context, [MarshalAs(UnmanagedType.LPStr)]string file, SslFileType type);

        [DllImport(LibSsl, EntryPoint = "SSL_CTX_load_verify_locations", SetLastError = true)]
        public static extern unsafe int SslCtxLoadVerifyLocationsPointer(IntPtr context, void* caFile, void* caPath);

        [DllImport(LibSsl, EntryPoint = "SSL_CTX_load_verify_locations", SetLastError = true)]
        public static extern int SslCtxLoadVerifyLocations(IntPtr context, [MarshalAs(UnmanagedType.LPStr)]string caFile, [MarshalAs(UnmanagedType.LPStr)]string caPath);

        [DllImport(LibSsl, EntryPoint = "SSL_CTX_set_verify_depth", SetLastError = true)]
        public static extern void SslCtxSetVerifyDepth(IntPtr context, int depth);

        [DllImport(LibSsl, EntryPoint = "SSL_CTX_set_verify", SetLastError = true)]
        public static extern void SslCtxSetVerify(IntPtr context, int mode, [MarshalAs(UnmanagedType.FunctionPtr)]Func<int, IntPtr, int> callback);

        [DllImport(LibSsl, EntryPoint = "SSL_CTX_check_private_key", SetLastError = true)]
        public static extern int SslCtxCheckPrivateKey(IntPtr context);

        /// <summary>
        /// Length is in bytes, and OpenSSL caps session id contexts at 32 bytes. The char* type
        /// only carries the address of the byte buffer.
        /// </summary>
        [DllImport(LibSsl, EntryPoint = "SSL_CTX_set_session_id_context", SetLastError = true)]
        public static extern unsafe int SslCtxSetSessionIdContext(IntPtr context, char* sessionIdContext, int length);

        [DllImport(LibSsl, EntryPoint = "SSL_new", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern IntPtr SslNew(IntPtr context);

        [DllImport(LibSsl, EntryPoint = "SSL_set_fd", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int SslSetFd(IntPtr ssl, int fileDescriptor);

        [DllImport(LibSsl, EntryPoint = "SSL_get_fd", SetLastError = true)]
        public static extern int SslGetFd(IntPtr ssl);

        [DllImport(LibSsl, EntryPoint = "SSL_accept", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern int SslAccept(IntPtr ssl);

        [DllImport(LibSsl, EntryPoint = "SSL_connect", SetLastError = true)]
        public static extern int SslConnect(IntPtr ssl);

        [DllImport(LibSsl, EntryPoint = "SSL_shutdown", SetLastError = true)]
        public static extern int SslShutdown(IntPtr ssl);

        [DllImport(LibSsl, EntryPoint = "SSL_free", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern void SslFree(IntPtr ssl);

        /// <summary>
        /// Peek, read and write return the byte count on success. A result of zero or less must be
        /// passed with the same session to SslGetError to learn whether to retry.
        /// </summary>
        [DllImport(LibSsl, EntryPoint = "SSL_peek", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int SslPeek(IntPtr ssl, byte* buffer, int count);

        [DllImport(LibSsl, EntryPoint = "SSL_read", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int SslRead(IntPtr ssl, byte* buffer, int count);

        [DllImport(LibSsl, EntryPoint = "SSL_write", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe int SslWrite(IntPtr ssl, byte* buffer, int count);

        [DllImport(LibSsl, EntryPoint = "SSL_want", SetLastError = true)]
        public static extern SslWantState SslWant(IntPtr ssl);

        [DllImport(LibSsl, EntryPoint = "SSL_get_error", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        public static extern SslErrorCode SslGetError(IntPtr ssl, int returnCode);

        /// <summary>
        /// Results of SSL_want, describing what the session is waiting for.
        /// </summary>
        public enum SslWantState : int {
            Nothing = 1,
            Write = 2,
            Read = 3,
            Lookup = 4
        }

        /// <summary>
        /// Return values of a server name callback. Ok accepts the name, NoAck lets the handshake
        /// continue without acknowledging it, and the alert values warn or abort.
        /// </summary>
        private enum SniResult : int {
            Ok = 0,
            AlertWarning = 1,
            AlertFatal = 2,
            NoAck = 3
        }

        /// <summary>
        /// Results of SSL_get_error. WantRead and WantWrite mean a nonblocking call should be
        /// retried once the socket is ready; ZeroReturn means the peer closed the TLS connection.
        /// </summary>
        public enum SslErrorCode : int {
            None = 0,
            Ssl = 1,
            WantRead = 2,
            WantWrite = 3,
            WantX509Lookup = 4,
            Syscall = 5,
            ZeroReturn = 6,
            WantConnect = 7,
            WantAccept = 8
        }

        [DllImport(LibSsl, EntryPoint = "ERR_print_errors_fp", SetLastError = true)]
        public static extern void ErrPrintErrorsFp(int file);

        /// <summary>
        /// Pops the oldest code from this thread's OpenSSL error queue; zero means the queue is
        /// empty.
        /// </summary>
        [DllImport(LibSsl, EntryPoint = "ERR_get_error", SetLastError = true)]
        public static extern ulong ErrGetError();

        [DllImport(LibSsl, EntryPoint = "ERR_error_string", SetLastError = true)]
        public static extern unsafe void* ErrErrorString(ulong errorCode, byte* buffer);

        /// <summary>
        /// Writes at most length bytes, truncating the text and always ending it with a NUL.
        /// </summary>
        [DllImport(LibSsl, EntryPoint = "ERR_error_string_n", SetLastError = true)]
        public static extern unsafe void ErrErrorStringN(ulong errorCode, byte* buffer, int length);

        /// <summary>
        /// The locking and thread id callbacks let OpenSSL serialize its shared state across
        /// threads; CRYPTO_num_locks gives how many locks it will ask for.
        /// </summary>
        [DllImport(LibSsl, EntryPoint = "CRYPTO_set_locking_callback", SetLastError = true)]
        private static extern void CryptoSetLockingCallback([MarshalAs(UnmanagedType.FunctionPtr)]Action<int, int, IntPtr, int> callback);

        [DllImport(LibSsl, EntryPoint = "CRYPTO_set_id_callback", SetLastError = true)]
        private static extern void CryptoSetIdCallback([MarshalAs(UnmanagedType.FunctionPtr)]Func<UIntPtr> callback);

        [DllImport(LibSsl, EntryPoint = "CRYPTO_num_locks", SetLastError = true)]
        private static extern int CryptoNumLocks();

        [DllImport(LibSsl, EntryPoint = "SSL_CTX_callback_ctrl", SetLastError = true)]
        private static extern int SslCtxCallbackCtrl(IntPtr context, int command, IntPtr callback);

        [DllImport(LibSsl, EntryPoint = "SSL_CTX_set_options", SetLastError = true)]
        private static extern ulong SslCtxSetOptions(IntPtr context, ulong options);

        [DllImport(LibSsl, EntryPoint = "SSL_CTX_ctrl", SetLastError = true)]
        private static extern int SslCtxCtrl(IntPtr context, int command, int value, IntPtr argument);

        /// <summary>
        /// Moves a session onto another context; ServerNameCallback uses it mid-handshake to apply
        /// the certificate chosen for a host.
        /// </summary>
        [DllImport(LibSsl, EntryPoint = "SSL_set_SSL_CTX", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        private static extern IntPtr SslSetSslCtx(IntPtr ssl, IntPtr context);

        [DllImport(LibSsl, EntryPoint = "SSL_get_SSL_CTX", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        private static extern IntPtr SslGetSslCtx(IntPtr ssl);

        /// <summary>
        /// Returns a pointer owned by the session to the NUL-terminated name, or null when the
        /// client sent none.
        /// </summary>
        [DllImport(LibSsl, EntryPoint = "SSL_get_servername", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        private static unsafe extern sbyte* SslGetServerName(IntPtr ssl, int type);

        /// <summary>
        /// Returns 1 once the handshake has completed.
        /// </summary>
        [DllImport(LibSsl, EntryPoint = "SSL_is_init_finished", SetLastError = true)]
        private static extern int SslIsInitFinished(IntPtr ssl);

        [DllImport(LibSsl, EntryPoint = "SSL_get_version", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        private static extern IntPtr SslGetVersion(IntPtr ssl);

        /// <summary>
        /// Supplies the calling thread's id to OpenSSL through threadIdCallback.
        /// </summary>
        [DllImport(LibC, EntryPoint = "pthread_self", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        private static extern UIntPtr PthreadSelf();

        #endregion

        /// <summary>
        /// Runs before any member of the class is first used, so library strings are loaded before
        /// any context is built or any error text is read.
        /// </summary>
        static OpenSslNative() {
            // OPENSSL_INIT_LOAD_SSL_STRINGS | OPENSSL_INIT_LOAD_CRYPTO_STRINGS
            OpenSslInitSsl(0x00200000 | 0x00000002, IntPtr.Zero);
        }

        /// <summary>
        /// Builds a server context from PEM certificate and key files and registers it under each
        /// given host name. The steps run in order: create, set the mode, set up verification and
        /// the session id context, load and cross-check certificate and key, then install SNI,
        /// protocol and cipher settings. Registration comes last, so the map only receives a
        /// context that passed every step. Throws when a path is null or empty, a file is missing,
        /// or any load fails.
        /// </summary>
        public static unsafe IntPtr CreateServerContext(string certificateFile, string privateKeyFile, string protocols, string[] hostNames, string cipherList = null) {

            // Both paths are required; the exception carries no parameter name.
            if(string.IsNullOrEmpty(certificateFile) || string.IsNullOrEmpty(privateKeyFile)) {
                throw new ArgumentNullException();
            }

            if(!File.Exists(certificateFile) || !File.Exists(privateKeyFile)) {
                throw new Exception(StringDecoder.CachedText393());
            }

            // Zero means OpenSSL could not create the context; the queued error text is appended
            // to the message.
            IntPtr context = SslCtxNew(Sslv23ServerMethod());
            if(context == IntPtr.Zero) {
                throw new Exception(StringDecoder.CachedText394() + GetErrorString(ErrGetError()));
            }
            // SSL_MODE_ACCEPT_MOVING_WRITE_BUFFER: PosixApi's TLS writes retry from arrays that may have moved.
            SetMode(context, 2);

            // The certificate file also serves as the trusted CA file for peer verification, with
            // a chain depth limit of 10.
            SslCtxLoadVerifyLocations(context, certificateFile, null);
            SslCtxSetVerifyDepth(context, 10);

            // Holds the session id context bytes; at most 30 of the 31 allocated bytes are filled
            // and passed on.
            IntPtr sessionIdContext = Marshal.AllocHGlobal(31);
            Encoding encoding = Encoding.ASCII;
            string prefix = StringDecoder.CachedText395();
            byte[] sessionIdBytes;
            int sessionIdLength;
            string suffix;

            // With at least one host name, the suffix is the hostNames array object's hash code,
            // formatted with a fixed format string. Contexts built from different array instances
            // therefore usually get different id contexts. With no host names, a fixed suffix is
            // used.
            if(hostNames != null && hostNames.Length >= 1) {
                int hash = hostNames.GetHashCode();
                suffix = hash.ToString(StringDecoder.GetString14());
            }
            else {
                suffix = StringDecoder.CachedText396();
            }
            sessionIdBytes = encoding.GetBytes(prefix + suffix);
            // Capped at 30 bytes, within OpenSSL's 32-byte limit. For example, a 36-byte prefix
            // plus suffix passes only its first 30 bytes.
            sessionIdLength = sessionIdBytes.Length < 30 ? sessionIdBytes.Length : 30;
            Marshal.Copy(sessionIdBytes, 0, sessionIdContext, sessionIdLength);
            SslCtxSetSessionIdContext(context, (char*)(void*)sessionIdContext, sessionIdLength);

            // Each loader returns 1 on success. The key must also match the certificate, or
            // SslCtxCheckPrivateKey fails.
            if(SslCtxUseCertificateFile(context, certificateFile, SslFileType.Pem) != 1) {
                throw new Exception(StringDecoder.CachedText397());
            }
            if(SslCtxUsePrivateKeyFile(context, privateKeyFile, SslFileType.Pem) != 1) {
                throw new Exception(StringDecoder.CachedText398());
            }
            if(SslCtxCheckPrivateKey(context) != 1) {
                throw new Exception(StringDecoder.CachedText399());
            }

            // These settings come after the key check. On a rejected cipher list, ApplyCipherList
            // frees the context itself before throwing.
            SetServerNameCallback(context, serverNameCallback);
            ConfigureProtocols(context, protocols);
            ApplyCipherList(context, cipherList);

            // Example: a first call with hosts a and b maps both to context 1 and, as no default
            // exists, makes it lastContext. A second call with only a maps a to context 2. Context
            // 1 is still mapped by b, so it is kept, and because it was the default, lastContext
            // moves to context 2.
            if(hostNames != null) {
                foreach(string host in hostNames) {
                    if(!string.IsNullOrEmpty(host)) {
                        // Empty names are skipped; a name not yet in the map simply takes this
                        // context.
                        if(!contexts.ContainsKey(host)) {
                            contexts[host] = context;
                        }
                        else {
                            IntPtr previous = contexts[host];
                            bool wasDefault = previous == lastContext;
                            contexts[host] = context;
                            // freed once no host maps to it any more, so not while it serves hosts outside this list
                            if(previous != context && !contexts.Values.Contains(previous)) {
                                FreeContext(previous);
                            }
                            if(wasDefault) {
                                lastContext = context;
                            }
                        }
                        // This context also becomes the default when the host equals a fixed name
                        // or when no default is set yet.
                        if(host == StringDecoder.GetString347() || lastContext == IntPtr.Zero) {
                            lastContext = context;
                        }
                    }
                }
            }
            return context;
        }

        /// <summary>
        /// Turns a protocol list into OpenSSL option bits that disable every version not named.
        /// Each name is lowercased, matched by its FNV-1a hash and then confirmed by exact string
        /// comparison, so a hash collision cannot pick the wrong branch.
        /// </summary>
        private static void ConfigureProtocols(IntPtr context, string protocols) {
            // A null or empty list is replaced by a fixed default list.
            if(string.IsNullOrEmpty(protocols)) {
                protocols = StringDecoder.CachedText400();
            }
            string[] protocolNames;
            // The separator depends on content: one marker string selects splitting on spaces,
            // another on commas, and otherwise the whole text is one name. If splitting leaves no
            // names, every flag stays false and all four disabling bits are set.
            if(protocols.IndexOf(StringDecoder.GetString11()) != -1) {
                protocolNames = protocols.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            }
            else if(protocols.IndexOf(StringDecoder.CachedText401()) != -1) {
                protocolNames = protocols.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
            else {
                protocolNames = new string[] { protocols };
            }
            bool allowSsl3 = false;
            bool allowTls1 = false;
            bool allowTls11 = false;
            bool allowTls12 = false;
            foreach(string protocolName in protocolNames) {
                string protocol = protocolName.ToLower();
                uint hash = Fnv1aHasher.ComputeFnv1aHash(protocol);
                if((hash == 2000023786u && protocol == StringDecoder.CachedText402())
                    || (hash == 1937842534u && protocol == StringDecoder.CachedText403())) {
                    allowSsl3 = true;
                }
                else if(hash == 826917886u && protocol == StringDecoder.CachedText404()) {
                    // This single name enables all three TLS versions at once.
                    allowTls1 = true;
                    allowTls11 = true;
                    allowTls12 = true;
                }
                else if((hash == 3461564353u && protocol == StringDecoder.CachedText405())
                    || (hash == 709761911u && protocol == StringDecoder.CachedText406())
                    || (hash == 595943486u && protocol == StringDecoder.CachedText407())
                    || (hash == 1149104063u && protocol == StringDecoder.CachedText408())
                    || (hash == 2968823817u && protocol == StringDecoder.CachedText409())
                    || (hash == 733481392u && protocol == StringDecoder.CachedText410())) {
                    allowTls1 = true;
                }
                else if((hash == 692984292u && protocol == StringDecoder.CachedText411())
                    || (hash == 612721105u && protocol == StringDecoder.CachedText412())
                    || (hash == 750259011u && protocol == StringDecoder.CachedText413())
                    || (hash == 2952046198u && protocol == StringDecoder.CachedText414())) {
                    allowTls11 = true;
                }
                else if((hash == 743317149u && protocol == StringDecoder.CachedText415())
                    || (hash == 562388248u && protocol == StringDecoder.CachedText416())
                    || (hash == 767036630u && protocol == StringDecoder.CachedText417())
                    || (hash == 2935268579u && protocol == StringDecoder.CachedText418())) {
                    allowTls12 = true;
                }
                else {
                    // An unrecognized name still enables TLS 1.0 rather than being rejected. For
                    // example, a list holding only an unknown name leaves TLS 1.0 on and sets the
                    // bits for SSL 3, TLS 1.1 and TLS 1.2.
                    allowTls1 = true;
                }
            }
            // Each version not allowed adds its own disabling bit. SSL_CTX_set_options only adds
            // bits, so a later call can narrow the set further but never widen it.
            int options = 0;
            if(!allowSsl3) {
                options |= 33554432;
            }
            if(!allowTls1) {
                options |= 67108864;
            }
            if(!allowTls11) {
                options |= 268435456;
            }
            if(!allowTls12) {
                options |= 134217728;
            }
            if(context != IntPtr.Zero) {
                // Two fixed options are always set, whatever the list; the version bits follow
                // only when at least one version is disabled.
                SetOptions(context, 1048576);
                SetOptions(context, 16777216);
                if(options != 0) {
                    SetOptions(context, options);
                }
            }
        }

        /// <summary>
        /// Null or empty keeps OpenSSL's default ciphers. On a rejected list the context is freed
        /// before throwing, so the caller must neither use nor free the handle after this
        /// exception.
        /// </summary>
        private static void ApplyCipherList(IntPtr context, string cipherList) {
            if(string.IsNullOrEmpty(cipherList)) {
                return;
            }
            if(SslCtxSetCipherList(context, cipherList) != 1) {
                // The error text is read before freeing, so it describes the cipher failure.
                string error = GetErrorString(ErrGetError());
                SslCtxFree(context);
                throw new Exception(StringDecoder.CachedText419() + error);
            }
        }

        /// <summary>
        /// Temporary RSA key callback: returns the stored key for 512, 1024 or 2048 bits. Any other
        /// length generates a new key on every call, with exponent 65537 and no progress callback.
        /// </summary>
        private static unsafe IntPtr GetTemporaryRsaKey(IntPtr ssl, int isExport, int keyLength) {
            switch(keyLength) {
                case 512:
                return rsaKey512;
                case 1024:
                return rsaKey1024;
                case 2048:
                return rsaKey2048;
                default:
                return RsaGenerateKey(keyLength, (IntPtr)RsaExponent, null, null);
            }
        }

        /// <summary>
        /// Allocates one mutex per OpenSSL lock, then installs the id and locking callbacks. The
        /// mutexes are filled first because OpenSSL may call LockingCallback with any index once it
        /// is installed. A lock count below one installs nothing.
        /// </summary>
        private static void InitializeLocking() {
            int lockCount = CryptoNumLocks();
            if(lockCount < 1) {
                return;
            }
            mutexes = new IntPtr[lockCount];
            for(int index = 0; index < lockCount; ++index) {
                // Gives each mutex 40 bytes of unmanaged storage, initialized with default
                // attributes. The garbage collector never moves this storage, and a pthread mutex
                // must stay at one address.
                mutexes[index] = Marshal.AllocHGlobal(40);
                PthreadMutexInit(mutexes[index], IntPtr.Zero);
            }
            CryptoSetIdCallback(threadIdCallback);
            CryptoSetLockingCallback(lockingCallback);
        }

        /// <summary>
        /// Bit 1 of mode set means lock, and clear means unlock. The index comes from OpenSSL and
        /// must be below the count allocated in InitializeLocking; file and line are ignored.
        /// </summary>
        private static void LockingCallback(int mode, int index, IntPtr file, int line) {
            if((mode & 1) == 1) {
                PthreadMutexLock(mutexes[index]);
            }
            else {
                PthreadMutexUnlock(mutexes[index]);
            }
        }

        /// <summary>
        /// Runs inside the handshake. It looks up the client's requested host name and, if a
        /// context is registered for it, moves the session onto that context. A null session or an
        /// unregistered name returns NoAck, which leaves the session on the context it was created
        /// from.
        /// </summary>
        private static SniResult ServerNameCallback(IntPtr ssl, IntPtr alert, IntPtr argument) {
            if(ssl == IntPtr.Zero) {
                return SniResult.NoAck;
            }
            string serverName = GetServerName(ssl);
            IntPtr context;
            if(!contexts.TryGetValue(serverName, out context)) {
                context = IntPtr.Zero;
            }
            if(context == IntPtr.Zero) {
                return SniResult.NoAck;
            }
            // Skips the switch when the session already uses the matching context.
            if(context != SslGetSslCtx(ssl)) {
                SslSetSslCtx(ssl, context);
            }
            return SniResult.Ok;
        }

        /// <summary>
        /// Type 0 requests the host name; the NUL-terminated bytes are copied into a managed
        /// string, so nothing refers to session memory afterwards.
        /// </summary>
        private static unsafe string GetServerName(IntPtr ssl) {
            return new string(SslGetServerName(ssl, 0));
        }

        /// <summary>
        /// Ignores a zero handle. The context is not removed from the host map, so callers must not
        /// free a context that is still registered there.
        /// </summary>
        public static void FreeContext(IntPtr context) {
            if(context == IntPtr.Zero) {
                return;
            }
            SslCtxFree(context);
        }

        /// <summary>
        /// Sends the close notification, then releases the session; the order matters because
        /// SSL_free invalidates the handle. The shutdown result is not checked, so a one-sided
        /// close is accepted.
        /// </summary>
        public static void FreeSession(IntPtr ssl) {
            if(ssl == IntPtr.Zero) {
                return;
            }
            SslShutdown(ssl);
            SslFree(ssl);
        }

        /// <summary>
        /// Errno values after which a nonblocking call can be retried rather than treated as a
        /// failure.
        /// </summary>
        private static bool IsTransientError(Errno error) {
            if(error == Errno.EAGAIN || error == Errno.EINTR || error == Errno.EWOULDBLOCK) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Formats an OpenSSL error code into a pinned 1024-byte managed buffer. ERR_error_string_n
        /// truncates and adds a NUL, so the ANSI read stops inside the buffer.
        /// </summary>
        internal static unsafe string GetErrorString(ulong errorCode) {
            byte[] buffer = new byte[1024];
            fixed (byte* pointer = buffer) {
                ErrErrorStringN(errorCode, pointer, 1024);
                return Marshal.PtrToStringAnsi((IntPtr)pointer);
            }
        }

        /// <summary>
        /// There is no bounds check, so the caller must keep offset + count within the buffer. The
        /// array is pinned only for the native call, and peeked bytes stay queued for the next
        /// read.
        /// </summary>
        public static unsafe int PeekBytes(IntPtr ssl, byte[] buffer, int offset, int count) {
            fixed(byte* pointer = buffer) {
                return SslPeek(ssl, pointer + offset, count);
            }
        }

        /// <summary>
        /// Same contract as PeekBytes, but the bytes are consumed. For example, a 4096-byte buffer
        /// with offset 100 and count 3996 can be filled through its last byte.
        /// </summary>
        public static unsafe int ReadBytes(IntPtr ssl, byte[] buffer, int offset, int count) {
            fixed(byte* pointer = buffer) {
                return SslRead(ssl, pointer + offset, count);
            }
        }

        /// <summary>
        /// Maps an error code to a fixed message; a code outside the enum falls back to its number,
        /// so 9 becomes "9".
        /// </summary>
        public static string DescribeSslError(SslErrorCode error) {
            switch(error) {
                case SslErrorCode.ZeroReturn: {
                    return StringDecoder.CachedText421();
                }
                case SslErrorCode.WantX509Lookup: {
                    return StringDecoder.CachedText422();
                }
                case SslErrorCode.WantWrite: {
                    return StringDecoder.CachedText423();
                }
                case SslErrorCode.WantRead: {
                    return StringDecoder.CachedText424();
                }
                case SslErrorCode.WantConnect: {
                    return StringDecoder.CachedText425();
                }
                case SslErrorCode.WantAccept: {
                    return StringDecoder.CachedText426();
                }
                case SslErrorCode.Syscall: {
                    return StringDecoder.CachedText427();
                }
                case SslErrorCode.Ssl: {
                    return StringDecoder.CachedText428();
                }
                case SslErrorCode.None: {
                    return StringDecoder.CachedText429();
                }
                default: {
                    return ((int)error).ToString();
                }
            }
        }

        /// <summary>
        /// Adds option bits and returns the full option mask now set. The int passes through uint,
        /// so its bits reach OpenSSL zero-extended into the 64-bit parameter, and the returned mask
        /// is truncated back to int.
        /// </summary>
        public static int SetOptions(IntPtr context, int options) {
            return (int)SslCtxSetOptions(context, (uint)options);
        }

        /// <summary> SSL_CTX_set_mode, the macro over SSL_CTX_ctrl's SSL_CTRL_MODE (33); returns the modes now set. </summary>
        public static int SetMode(IntPtr context, int mode) {
            return SslCtxCtrl(context, 33, mode, IntPtr.Zero);
        }

        /// <summary>
        /// Behaves exactly like SetOptions.
        /// </summary>
        public static int SetOptionsFlags(IntPtr context, int options) {
            return (int)SslCtxSetOptions(context, (uint)options);
        }

        /// <summary>
        /// Command 53 is OpenSSL's SSL_CTRL_SET_TLSEXT_SERVERNAME_CB. The function pointer stays
        /// valid only while the delegate is alive, which the static serverNameCallback field
        /// ensures.
        /// </summary>
        private static int SetServerNameCallback(IntPtr context, Func<IntPtr, IntPtr, IntPtr, SniResult> callback) {
            return SslCtxCallbackCtrl(context, 53, Marshal.GetFunctionPointerForDelegate(callback));
        }

        /// <summary>
        /// Command 54 sets the value OpenSSL passes as the third argument of the server name
        /// callback.
        /// </summary>
        private static int SetServerNameArgument(IntPtr context, IntPtr argument) {
            return SslCtxCtrl(context, 54, 0, argument);
        }

        /// <summary>
        /// True only when SSL_is_init_finished returns 1, meaning the handshake is done and
        /// application data can flow.
        /// </summary>
        internal static bool IsHandshakeComplete(IntPtr ssl) {
            return SslIsInitFinished(ssl) == 1;
        }
    }
}

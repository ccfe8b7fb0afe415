/*
 * Answers one parsed request on a connection by choosing, step by step, a single response path: a
 * rate-limit reply, redirects, cached bodies, rewrites and location rules, blocked or bypassed
 * paths, static files, relays, proxies, or a queued work item. HandleRequest wraps
 * HandleRequestCore, and each branch of the core either sends a reply and then frees the
 * NativeBuffer and releases the IoChannel and PooledContext, or hands those objects to an async
 * send, session or executor that takes them over. When SendAsync is given a callback and returns
 * false, the branch frees the buffer and releases the channel itself. The buffer's released flag
 * is set to the keep-alive decision before each async send. TryRedirect, TryHandleLocation,
 * SendHeadResponse and EndConnection are helpers of the core, and the two Send overloads write
 * bytes without waiting for the result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;

using App.Native;
using App.Resources;
using FileServer;

namespace App.Configuration
{
    internal static class StaticFileHandler
    {
        /// <summary>
        /// Entry point for a request. Any exception that escapes the core handler is caught here,
        /// and the transport, buffer and context are released so the pooled objects go back even
        /// when a branch fails halfway.
        /// </summary>
        public static void HandleRequest( NativeBuffer buffer, PooledContext context )
        {
            try
			{
            	HandleRequestCore( buffer, context );
			}
			catch( Exception )
			{
                buffer.GetTransport().Release();
                buffer.Free();
				context.Release();
			}
		}

        /// <summary>
        /// Runs the checks in a fixed order, and the first one that matches answers the request and
        /// returns. Limits and host resolution come first, then the redirect and cache shortcuts,
        /// then path rewriting and resolution, and last the handler chosen by file extension,
        /// method and site configuration. Because each branch does its own cleanup, a new branch
        /// must also free or hand over the buffer, the channel and the context.
        /// </summary>
        private static unsafe void HandleRequestCore( NativeBuffer buffer, PooledContext context )
        {
            IoChannel channel = buffer.GetTransport();

            // A MaxRequests value of zero or less turns the limit off. For example, with a limit
            // of 10, the eleventh open handle from the same remote address gets the busy reply,
            // and that address is counted in HitTracker.
            if( ServerHost.MaxRequests() > 0 && HandleTable.CountFor( channel.RemoteAddress() ) > ServerHost.MaxRequests() )
            {
                HitTracker.Hit( channel.RemoteAddress() );

                byte[] busyResponse = ResponseFactory.CreateServiceUnavailable( StringDecoder.LookupString832() );
                Send( channel, busyResponse );

                buffer.Free();
                channel.Release();
                context.Release();

                return;
            }

            // A request with no host, or with port 0, takes its values from the local endpoint, so
            // the host lookup and cache key below always have a host and a port.
            if( string.IsNullOrEmpty( context.Host ) )
            {
                context.Host = PlatformNative.UintToIPv4String( channel.LocalAddress() );
            }

            if( context.Port == 0 )
            {
                context.Port = channel.LocalPort();
            }

            // The filter is the site matched by the computed key, host, raw path, local port and
            // local address. A null result means no site serves this request.
            RequestFilter filter = EngineRegistry.ResolveHost( context.ComputeKey(), context.Host, context.RawPath, (int) channel.LocalPort(), (long) channel.LocalAddress() );
            // A miss on a connection that has no session gets a second lookup as if it came in on
            // port 443. If that lookup finds a site, the client is redirected to it. Otherwise the
            // original port is put back.
            if( ( filter == null ) && ( channel.Session() == IntPtr.Zero ) )
            {
                int originalPort = context.Port;
                context.Port = 443;
                // ResetHash is called after each Port change, so the key that ComputeKey builds
                // next reflects the port now set.
                context.ResetHash();
                if( EngineRegistry.ResolveHost( context.ComputeKey(), context.Host, context.RawPath, 443, (long) channel.LocalAddress() ) != null )
                {
                    string location = string.Format( StringDecoder.LookupString833(), context.Host, context.RequestPath );
                    if( !string.IsNullOrEmpty( context.QueryString ) )
                    {
                        // The query string is added to the redirect only when it is non-empty,
                        // with the LookupString834 text placed before it.
                        location += StringDecoder.LookupString834() + context.QueryString;
                    }
                    byte[] redirect = ResponseFactory.CreateRedirect( location );
                    Send( channel, redirect );

                    buffer.Free();
                    channel.Release();
                    context.Release();

                    return;
                }
                context.Port = originalPort;
                context.ResetHash();
            }

            // This point is reached with a null filter only when neither lookup found a site, or
            // when the connection has a session and the second lookup was skipped.
            if( filter == null )
            {
                byte[] badRequest = ResponseFactory.CreateBadRequest( StringDecoder.LookupString835() );
                Send( channel, badRequest );
                
                buffer.Free();
				channel.Release();
                context.Release();

				return;
            }

            // When TryRedirect sends a redirect, it does not release anything itself, so the
            // cleanup happens here.
            if( TryRedirect( channel, filter, context ) )
			{
                buffer.Free();
                channel.Release();
                context.Release();

                return;
            }

            string clientAddress = PlatformNative.UintToIPv4String( channel.RemoteAddress() );
            // The connection stays open only if the client asked for keep-alive and the site
            // allows it. Otherwise context.KeepAlive is set to false, so every header built later
            // announces that the connection will close.
            buffer.released = context.KeepAlive && filter.Config.AllowPartial;
            if( !buffer.released )
            {
                context.KeepAlive = false;
            }

            // A file held by the filter is sent as is, before any path handling. When SendAsync
            // accepts the send, the buffer and channel belong to the callback from
            // ConnectionManager, and only the context is released here.
            byte [] cachedFile = filter.LoadCachedFile();
            if( cachedFile != null )
            {
                byte [] cachedHeader = ResponseFactory.CreateHeaders( StringDecoder.CachedText548(), (long) cachedFile.Length, StringDecoder.GetString3(), DateTime.UtcNow, buffer.released, false, null );

                if( !SendExtensions.SendAsync( channel, cachedHeader, cachedFile, buffer, ConnectionManager.CreateCallback() ) )
                {
                    buffer.Free();
					channel.Release();
                }
                context.Release();

                return;
			}

			// The length check is cheap, so it runs before the string concatenation. The test
			// matches when the site root is the raw path plus the GetString16 text, and the client
			// is then redirected to that longer path.
			if( ( filter.SiteRootValue.Length == ( context.RawPath.Length + 1 ) ) &&
				( filter.SiteRootValue == ( context.RawPath + StringDecoder.GetString16() ) ) )
			{
                byte [] slashRedirect = ResponseFactory.CreateRedirect( context.RawPath + StringDecoder.GetString16() );
                Send( channel, slashRedirect, 0, slashRedirect.Length );

                buffer.Free();
                channel.Release();
                context.Release();

                return;
			}

			// Clients whose address lies outside the site's ranges, or that HitTracker reports as
			// hot, are refused before any cache or file work is done.
			if( filter.IsOutsideRanges( (long) channel.RemoteAddress() ) || HitTracker.IsHot( channel.RemoteAddress() ) )
			{
				Send( channel, ResponseFactory.CreateForbidden() );

                channel.Release();
                buffer.Free();
				context.Release();

				return;
			}

            // The response cache is used only for requests without a Range and for contexts not
            // marked reusable. Range requests and reusable contexts go on to the full path below.
            if( !context.HasRange && !context.reusable )
            {
                FileUtilities.CachedResource cached = FileUtilities.FindCached( context.ComputeKey() );
                if( cached != null )
                {
                    // The cached entry counts as unchanged when its ETag matches the client's
                    // ETag, ignoring case, or when the timestamps are equal. Either match is
                    // enough to send the not-modified reply.
                    if( ( string.Compare( cached.ETag, context.ETag, true ) == 0 ) ||
                        ( context.Timestamp == cached.Timestamp ) )
                    {
                        // The last argument is 128 minus the buffer's ReservedBytes. EndConnection
                        // raises ReservedBytes by one on each keep-alive pass, so this value
                        // becomes smaller as the same buffer serves more requests.
                        byte[] notModified = ResponseFactory.CreateNotModified( cached.ETag, cached.LastModified, context.KeepAlive, 128 - buffer.ReservedBytes );
                        buffer.released = context.KeepAlive;
                        if( !SendExtensions.SendAsync( channel, notModified, buffer, ConnectionManager.CreateCallback() ) )
                        {
                            buffer.Free();
                            channel.Release();
                        }
                    }
                    else
                    {
                        // The compressed body is used only when all three hold: the client accepts
                        // compression, the site allows it, and the entry has compressed content.
                        // If any one is missing, the plain Content is sent.
                        bool useCompressed = false;
                        if( context.AcceptsCompression && filter.AllowCompression && ( cached.CompressedContent != null ) )
                        {
                            useCompressed = true;
                        }

                        byte[] cachedHeaders = null;
                        // A stored header is reused only for an uncompressed reply. A compressed
                        // reply, or an entry without a stored header, gets headers built fresh
                        // with the length of the body actually being sent.
                        if( ( useCompressed )
                            || ( cached.Header == null ) )
                        {
                            cachedHeaders = ResponseFactory.CreateHeaders
                                (
                                    cached.ContentType,
                                    (long) ( ( useCompressed ) ? cached.CompressedContent.Length
                                                               : cached.Content.Length ),
                                    cached.ETag,
                                    cached.LastModified,
                                    context.KeepAlive,
                                    useCompressed,
                                    filter.Config.Notices
                                );
                        }
                        else
                        {
                            cachedHeaders = ResponseFactory.CreateHeaders
                                (
                                    cached.Header,
                                    context.KeepAlive,
                                    filter.Config.Notices
                                );
                        }

                        buffer.released = context.KeepAlive;
                        
                        if( !SendExtensions.SendAsync( channel, cachedHeaders, ( useCompressed ) ? cached.CompressedContent : cached.Content, buffer, ConnectionManager.CreateCallback() ) )
                        {
                            buffer.Free();
                            channel.Release();
                        }
                    }

                    // Cache hits are logged with the same fields as requests that are fully
                    // processed. The context is released here, whatever happened to the send.
                    ServerHost.LogError( filter.AppNameValue, clientAddress, context.Host, context.Method, context.RawPath, context.RequestPath, context.QueryString );
                    context.Release();

                    return;
                }

                long modified = 0L;
                string contentType = StringDecoder.GetString3();
                int hits = 0;

                // Fetch fills in the content type, the last-modified time in Unix seconds and a
                // hit count through its ref parameters. A null body means the cache has no entry
                // for this key.
                byte[] body = ResponseCache.Fetch( context.ComputeKey(),
                    ref contentType,
                    ref modified,
                    ref hits
                );

                if( body != null )
                {
                    // The headers and body are joined into a single array, so one async send
                    // carries the whole reply. The hit count goes out as an extra header made from
                    // the LookupString836 text followed by the count.
                    byte[] response = PlatformNative.ConcatBytes
                    (
                        ResponseFactory.CreateHeaders
                        (
                            contentType,
                            body.Length,
                            StringDecoder.GetString3(),
                            PlatformNative.UnixSecondsToDateTime( modified ).ToUniversalTime(),
                            context.KeepAlive,
                            false,

                            new List<string>
                            {
                                StringDecoder.LookupString836() + hits
                            }
                        ),

                        body
                    );

                    buffer.released = context.KeepAlive;
                    if( !SendExtensions.SendAsync( channel, response, buffer, ConnectionManager.CreateCallback() ) )
                    {
                        buffer.Free();
                        channel.Release();
                    }

                    ServerHost.LogError( filter.AppNameValue, clientAddress, context.Host, context.Method, context.RawPath, context.RequestPath, context.QueryString );
                    context.Release();

                    return;
                }
            }

            // Rewrite can change the context's paths, so every later check sees the rewritten path
            // and not the one the client sent.
            filter.Rewrite( ref context );
            if( filter.IsBypassed( context.Path ) )
            {
                HitTracker.Hit( channel.RemoteAddress() );

                byte [] notFound = ResponseFactory.CreateNotFound( StringDecoder.LookupString837() );
                Send( channel, notFound );

                buffer.Free();
                channel.Release();
                context.Release();

                return;
            }

            // When a location rule matches, TryHandleLocation answers or starts the session and
            // releases everything itself, so this method only returns.
            if( TryHandleLocation( channel, filter, buffer, context ) )
			{
				return;
			}

            bool needsSlash = false;
            // TryResolvePath may set needsSlash. In that case the client is redirected to the same
            // path with the GetString16 text added, and the query string is kept.
            bool resolved = filter.TryResolvePath( ref context, ref needsSlash );
            bool serveStatic = false;

            if( needsSlash )
            {
                string slashLocation = context.RequestPath + StringDecoder.GetString16();
                if( !string.IsNullOrEmpty( context.QueryString ) )
                {
                    slashLocation += StringDecoder.LookupString834() + context.QueryString;
                }

                byte [] slashResponse = ResponseFactory.CreateRedirect( slashLocation );
                Send( channel, slashResponse, 0, slashResponse.Length );

                buffer.Free();
                channel.Release();
                context.Release();

                return;
            }

            // An unresolved path falls back to the site's config path when GetConfigDirectory
            // finds a directory for it. The original request path is then written into the record
            // under the LookupString838 name, so later handlers can still read it.
            if( !resolved )
            {
                string configPath = filter.ConfigPath;
                if( !string.IsNullOrEmpty( configPath ) )
                {
                    string directory = filter.GetConfigDirectory( context.Path );
                    if( !string.IsNullOrEmpty( directory ) )
                    {
                        context.Path = configPath;
                        context.PhysicalPath = directory;
                        RecordBuffer.WriteNamedValue( buffer.GetHandle(), StringDecoder.LookupString838(), context.RequestPath );

                        resolved = true;
                    }
                }
            }

			// A path that is still unresolved and whose lowercase form equals LookupString839 gets
			// the built-in default page.
			if( ( !resolved ) &&
				( context.Path.ToLower() == StringDecoder.LookupString839() ) )
			{
                byte [] defaultPage = ResponseFactory.CreateDefaultPage();
                Send( channel, defaultPage, 0, defaultPage.Length );

                channel.Release();
                buffer.Free();
                context.Release();

				return;
			}

            string extension = PlatformNative.GetFileExtension( context.PhysicalPath );
            string lowerExtension = extension.ToLower();

			// The extension is compared here with its case intact, while the three file names are
			// compared ignoring case. Files that match get an empty not-found reply.
			if( extension == StringDecoder.CachedText656() )
			{
				string fileName = Path.GetFileName( context.PhysicalPath );
				if( ( string.Compare( fileName, StringDecoder.LookupString840(), true ) == 0 ) ||
					( string.Compare( fileName, StringDecoder.LookupString841(), true ) == 0 ) ||
					( string.Compare( fileName, StringDecoder.LookupString842(), true ) == 0 ) )
				{
                    byte [] emptyResponse = ResponseFactory.CreateNotFound( string.Empty );
                    Send( channel, emptyResponse, 0, emptyResponse.Length );

                    channel.Release();
                    buffer.Free();
                    context.Release();

                    return;
				}
			}

            // Files with this lowercase extension are handled by CacheRequestHandler. Any
            // exception from it closes the connection through EndConnection without keep-alive.
            if( lowerExtension == StringDecoder.GetString67() )
            {
				try
				{
					CacheRequestHandler handler = new CacheRequestHandler
                    (
                        channel,
                        buffer,
                
                        context.PhysicalPath,
                        context.RequestPath,
                        context.QueryString,
                        context.AcceptsCompression,
                        context.KeepAlive
                    );

					handler.Process();

                    // Such requests are logged only when the query string equals LookupString843
                    // exactly.
                    if( context.QueryString == StringDecoder.LookupString843() )
                    {
                        ServerHost.LogError( filter.AppNameValue, clientAddress, context.Host, context.Method, context.RequestPath, context.Path, context.QueryString );
                    }

                    context.Release();
				}
                catch( System.Exception )
                {
                    EndConnection( channel, buffer, false );
                    context.Release();
            	}
            }
            else
            {
                // The block check also receives the header value read from the record under the
                // LookupString816 name. The log line includes the client address, path and host,
                // and adds that header value only when it is non-empty.
                if( filter.IsBlocked( context.Method, context.Path, context.QueryString, RecordBuffer.ReadNamedValue( buffer.GetHandle(), StringDecoder.LookupString816() ) ) )
                {
                    HitTracker.Hit( channel.RemoteAddress() );

                    byte [] forbidden = ResponseFactory.CreateForbidden();
                    Send( channel, forbidden, 0, forbidden.Length );

                    string forwardedFor = RecordBuffer.ReadNamedValue( buffer.GetHandle(), StringDecoder.LookupString816() );
                    string message = StringDecoder.LookupString844() + clientAddress + StringDecoder.LookupString845();
                    message += StringDecoder.LookupString846() + context.Path + StringDecoder.LookupString847() + context.Host;
                    if( !string.IsNullOrEmpty( forwardedFor ) )
                    {
                        message += StringDecoder.LookupString848() + forwardedFor;
                    }

                    ServerHost.Log( message );

                    buffer.Free();
                    channel.Release();
                    context.Release();

                    return;
                }

                // Every request that passes the block check is logged before it is sent to one of
                // the handlers below.
                ServerHost.LogError( filter.AppNameValue, clientAddress, context.Host, context.Method, context.RequestPath, context.Path, context.QueryString );

				// Only this method together with one of the two raw paths gets the fixed options
				// reply. Other paths with this method continue to the handlers below.
				if( context.Method == StringDecoder.LookupString849() )
				{
					if( ( context.RawPath == StringDecoder.GetString347() ) ||
						( context.RawPath == StringDecoder.LookupString850() ) )
					{
                        byte [] optionsResponse = ResponseFactory.CreateOptionsResponse( buffer.released );
                        Send( channel, optionsResponse );

                        buffer.Free();
                        channel.Release();
                        context.Release();

                        return;
					}
				}

				SiteConfig.Route route = null;
                bool mapped = false;
				// serveStatic starts out false, so this block always runs. A file is served
				// directly only when all of these hold: there is a physical path, no route is
				// mapped for the extension, the extension is not protected, the site has no Ports
				// list, and the method equals LookupString851.
				if( !serveStatic )
				{
					mapped = filter.TryFindMapping( lowerExtension, ref route );
					serveStatic = !string.IsNullOrEmpty( context.PhysicalPath ) && !mapped && !filter.IsProtectedName( lowerExtension ) &&
						( filter.Config.Ports == null ) && string.Equals( context.Method, StringDecoder.LookupString851() );
				}

				if( serveStatic )
				{
					try
					{
						FileResponder responder = new FileResponder();

						// FileResponder receives the ETag, the header value stored under
						// LookupString852, the cache key, the range flag, the compression decision
						// and the timestamp. From this point it is responsible for sending the
						// reply.
						responder.Serve
						(
							channel,
							buffer,
							context.PhysicalPath,
							context.Path,
							context.QueryString,
							context.ETag,
							RecordBuffer.ReadNamedValue( buffer.GetHandle(), StringDecoder.LookupString852() ),
							context.ComputeKey(),
							context.HasRange,
							context.AcceptsCompression && filter.AllowCompression,
							context.KeepAlive,
							context.Timestamp,
							filter.Config.Notices
                        );

						context.Release();
					}
					catch( System.Exception )
					{
                        // When serving fails, ForgetPath is called with the context before
                        // cleanup, so the filter drops what it holds for this path.
                        filter.ForgetPath( context );

                        channel.Release();
                        buffer.Free();
                        context.Release();
					}

					return;
				}

                // A non-empty Ports list sends the whole raw record to a RelaySession. The buffer
                // is freed after Start returns, because the payload has already been copied out by
                // ReadAll.
                if( ( filter.Config.Ports != null ) && ( filter.Config.Ports.Length > 0 ) )
                {
                    try
                    {
                        RelaySession relay = new RelaySession( filter.Config.Ports );
                        byte [] payload = RecordBuffer.ReadAll( buffer.GetHandle() );

                        relay.Start( channel, payload );
                    }
                    catch
                    {
                        byte [] failure = ResponseFactory.CreateErrorResponse();

                        // If relaying fails, an error reply is sent, and its callback releases the
                        // channel once the send ends. When SendAsync refuses the send, the channel
                        // is released at once instead.
                        if( !SendExtensions.SendAsync( channel, failure, null, new CompletionCallback(
                                ( IoChannel target, object state, bool completed ) =>
                                {
                                    target.Release();
                                }
                            )
                        ) )
                        {
                            channel.Release();
                        }
                    }

                    buffer.Free();
                    context.Release();

                    return;
                }

                if( !string.IsNullOrEmpty( context.PhysicalPath ) )
                {
                    // For this method, SendHeadResponse writes only headers built from the file on
                    // disk. The objects are released here even when SendHeadResponse returned
                    // without sending anything.
                    if( context.Method == StringDecoder.LookupString853() )
                    {
                        SendHeadResponse( channel, buffer, filter.PhysicalRootValue, filter.SiteRootValue, context.Path );

                        buffer.Free();
                        channel.Release();
                        context.Release();

                        return;
                    }

                    if( mapped )
                    {
                        try
                        {
                            ProxySession proxy;
                            // A local route builds a proxy from the route's path, and a remote
                            // route builds one from its host and port. Any other kind of route
                            // ends the request without sending a reply.
                            switch( route.Kind )
                            {
                                case SiteConfig.RouteKind.Local:
                                {
                                    proxy = new ProxySession( route.Path, context.Method, context.HttpVersion );
                                    break;
                                }

                                case SiteConfig.RouteKind.Remote:
                                {
                                    proxy = new ProxySession( route.Host, route.Port, context.Method, context.HttpVersion );
                                    break;
                                }

                                default:
                                {
                                    buffer.Free();
                                    channel.Release();
                                    context.Release();

                                    return;
                                }
                            }

                            RequestDispatcher.Dispatch( channel, buffer, context, filter.PhysicalRootValue, proxy );
                        }
                        catch( System.Exception )
                        {
                            // The error reply is sent only while the channel still has a positive
                            // descriptor or reports itself open. Either way, the buffer and
                            // context are released.
                            if( channel.Descriptor() > 0 || channel.IsOpen() )
                            {
                                byte [] proxyFailure = ResponseFactory.CreateErrorResponse();

                                if( !SendExtensions.SendAsync( channel, proxyFailure, null, new CompletionCallback(
                                        ( IoChannel target, object state, bool completed ) =>
                                        {
                                            target.Release();
                                        }
                                    )
                                ) )
                                {
                                    channel.Release();
                                }
                            }

                            buffer.Free();
                            context.Release();
                        }

				        return;
                    }
                }

				// This is where every request lands that none of the branches above handled. The
				// work item takes over the filter, channel, context and buffer, and
				// RequestExecutor finishes the request.
				RequestExecutor.WorkItem work = new RequestExecutor.WorkItem();
                work.Handler = filter;
                work.Transport = channel;
                work.Context = context;
				work.Buffer = buffer;

				RequestExecutor.Execute( work );
            }
        }

        /// <summary>
        /// Asks the filter for a redirect, telling it whether the connection has a session. It
        /// returns true only after a redirect has been sent, and the caller then does the cleanup.
        /// </summary>
        private static bool TryRedirect( IoChannel channel, RequestFilter filter, PooledContext context )
        {
            string location = StringDecoder.GetString3();
            // The status starts at 301. HttpStatusCode.Moved and MovedPermanently are both 301, so
            // if the filter leaves the status alone, the permanent form is sent. Any other status
            // the filter sets gets the plain redirect.
            int status = (int) HttpStatusCode.MovedPermanently;

            if( !filter.TryRedirect( context.Host, context.RequestPath, context.QueryString, channel.Session() != IntPtr.Zero, ref location, ref status ) )
            {
				return false;
            }

            byte [] response = null;
            if( status == (int) HttpStatusCode.Moved )
            {
            	response = ResponseFactory.CreateMovedPermanently( location );
            }
            else
            {
                response = ResponseFactory.CreateRedirect( location );
            }

            Send( channel, response );
            return true;
        }

        /// <summary>
        /// Without keep-alive, frees the buffer and releases the channel. With keep-alive, it
        /// counts one more reserved byte on the buffer and gives the buffer back to
        /// ConnectionManager to serve the next request on that connection.
        /// </summary>
        private static void EndConnection( IoChannel channel, NativeBuffer buffer, bool keepAlive = false )
        {
            if( !keepAlive )
            {
                buffer.Free();
                channel.Release();
                return;
            }

            buffer.ReservedBytes++;
            ConnectionManager.ServeConnection( buffer );
        }

        /// <summary>
        /// Sends the whole array. The result of SendAsync is ignored in both overloads, so the
        /// caller's cleanup runs right after the send starts.
        /// </summary>
        private static void Send( IoChannel channel, byte[] data )
        {
            Send( channel, data, 0, data.Length );
        }

        private static void Send( IoChannel channel, byte[] data, int offset, int count )
        {
            SendExtensions.SendAsync( channel, data, offset, count );
        }
        
        /// <summary>
        /// Builds a header-only reply for a file under the site's physical root. When root or path
        /// is missing, or when the path does not start with the prefix, the method returns without
        /// sending anything.
        /// </summary>
        private static void SendHeadResponse( IoChannel channel, NativeBuffer buffer, string root, string prefix, string path )
        {
            if( ( root == null ) || ( root == StringDecoder.GetString3() ) )
            {
                return;
            }

            if( ( prefix == null ) || ( prefix == StringDecoder.GetString3() ) )
            {
                prefix = StringDecoder.GetString16();
            }

            if( ( path == null ) || ( path == StringDecoder.GetString3() ) )
            {
                return;
            }

            // The prefix is cut from the start of the path, and the rest is made to start with the
            // GetString16 text before it is joined to the root. For example, with prefix "/app"
            // and path "/app/a.txt", the rest is "/a.txt".
            if( !path.StartsWith( prefix ) )
            {
                return;
            }

            path = path.Substring( prefix.Length );
            if( ( path == null ) || ( path == StringDecoder.GetString3() ) )
            {
                return;
            }

            if( !path.StartsWith( StringDecoder.GetString16() ) )
            {
                path = StringDecoder.GetString16() + path;
            }

            string fullPath = root + path;
            // Two replacements turn the LookupString812 and GetString13 texts into the GetString16
            // text. After that, separators are switched to the platform's own: on a system that
            // uses '/', every '\' becomes '/', and on one that uses '\', the opposite happens.
            fullPath = fullPath.Replace( StringDecoder.LookupString812(), StringDecoder.GetString16() );
            fullPath = fullPath.Replace( StringDecoder.GetString13(), StringDecoder.GetString16() );

            char separator = Path.DirectorySeparatorChar;
            char otherSeparator = ( separator == '/' ) ? '\\' : '/';
            fullPath = fullPath.Replace( otherSeparator, separator );

            try
            {
                FileInfo file = new FileInfo( fullPath );

                byte [] response = null;

                // A missing file gets a not-found header reply built from the relative path.
                if( !file.Exists )
                {
                    response = ResponseFactory.CreateHeadNotFound( path );
                    Send( channel, response );

                    file = null;
                    return;
                }

                StringBuilder headers = new StringBuilder();

                string extension = PlatformNative.GetFileExtension( fullPath );
                if( extension == null )
                {
                    extension = StringDecoder.GetString3();
                }

                headers.Append( StringDecoder.CachedText513() );
                headers.Append( StringDecoder.LookupString854() + PlatformNative.GetPlatformName() + StringDecoder.GetString345() );

                headers.Append( StringDecoder.CachedText514() + DateTime.Now.ToUniversalTime().ToString( StringDecoder.CachedText531() ) + StringDecoder.GetString345() );
                // Content-length comes from the size of the file on disk, and the type comes from
                // the extension's MIME lookup, with the GetString3 text used when the extension is
                // null. The last-modified time is the file's write time in UTC.
                headers.Append( StringDecoder.CachedText517() + file.Length.ToString() + StringDecoder.GetString345() );
                headers.Append( StringDecoder.CachedText545() );
                headers.Append( StringDecoder.CachedText516() + ResponseFactory.GetMimeType( extension ) + StringDecoder.GetString345() );
                headers.Append( StringDecoder.CachedText519() + file.LastWriteTime.ToUniversalTime().ToString( StringDecoder.CachedText531() ) + StringDecoder.GetString345() );
                headers.Append( StringDecoder.CachedText520() );

                headers.Append( StringDecoder.GetString345() );

                file = null;

                // The headers are encoded with Encoding.Default. Any exception while reading the
                // file or sending is swallowed, so the client gets no reply from this method and
                // the caller releases the objects.
                response = Encoding.Default.GetBytes( headers.ToString() );
                Send( channel, response, 0, response.Length );
            }
            catch
            {
            }
		}

        /// <summary>
        /// Returns false only when no location rule matches the path. In every other case it
        /// answers or hands off the request, takes care of releasing, and returns true.
        /// </summary>
        private static unsafe bool TryHandleLocation( IoChannel channel, RequestFilter filter, NativeBuffer buffer, PooledContext context )
        {
            LocationRule rule = filter.FindLocationRule( context.Path );
            if( rule == null ) return false;

            bool denied = false;
            // An exception during the block check is treated as a denial, so the request is
            // refused instead of being forwarded.
            try
            {
                denied = filter.IsBlocked( context.Method, context.Path, context.QueryString, ( RecordBuffer.ReadNamedValue( buffer.GetHandle(), StringDecoder.LookupString816() ) ) );
            }
            catch( System.Exception )
            {
                denied = true;
            }

            if( denied )
            {
                HitTracker.Hit( channel.RemoteAddress() );

                string forwardedFor = RecordBuffer.ReadNamedValue( buffer.GetHandle(), StringDecoder.LookupString816() );
                string message = StringDecoder.LookupString844() + PlatformNative.UintToIPv4String( channel.RemoteAddress() ) + StringDecoder.LookupString845();
                message += StringDecoder.LookupString855() + context.Path + StringDecoder.LookupString847() + context.Host;

                // The query string is added to the log line only when it differs from the
                // GetString3 text.
                if( context.QueryString != StringDecoder.GetString3() )
                {
                    message += StringDecoder.LookupString856() + context.QueryString;
                }

                if( !string.IsNullOrEmpty( forwardedFor ) )
                {
                    message += StringDecoder.LookupString848() + forwardedFor;
                }

                ServerHost.Log( message );

                byte [] forbidden = ResponseFactory.CreateForbidden();
                Send( channel, forbidden );

                buffer.Free();
                channel.Release();
                context.Release();

                return true;
            }

            try
            {
                string clientAddress = PlatformNative.UintToIPv4String( channel.RemoteAddress() );

                // The client's address is added to the end of the forwarded chain, separated by
                // the LookupString857 text, or becomes the whole chain when there was none. The
                // address is also written under its own name before the session starts.
                string forwardedChain = RecordBuffer.ReadNamedValue( buffer.GetHandle(), StringDecoder.LookupString816() );
                if( string.IsNullOrEmpty( forwardedChain ) )
                {
                    forwardedChain = clientAddress;
                }
                else
                {
                    forwardedChain += StringDecoder.LookupString857() + clientAddress;
                }

                RecordBuffer.WriteNamedValue( buffer.GetHandle(), StringDecoder.LookupString816(), forwardedChain );
                RecordBuffer.WriteNamedValue( buffer.GetHandle(), StringDecoder.LookupString817(), clientAddress );
                ServerHost.LogError( filter.AppNameValue, clientAddress, context.Host, context.Method, context.RequestPath, context.Path, context.QueryString );

                RequestSession session = new RequestSession( filter.Config );
                // RequestSession takes over the channel and buffer. If setup throws, they are
                // released here. The context is released in the finally block on both paths, so it
                // does not stay open after BeginRequest returns.
                session.BeginRequest( channel, buffer, context, rule );
            }
            catch( System.Exception )
            {
                channel.Release();
                buffer.Free();
            }
            finally
            {
                context.Release();
            }

            return true;
        }

        /// <summary>
        /// Checks requests whose path ends in one of five suffixes, compared without case, and then
        /// checks the referer against the host. It returns true after sending a rejection or
        /// redirect and closing the connection, and false when the request may go on.
        /// </summary>
        private static unsafe bool IsHotlinkRejected( IoChannel channel, PooledContext context, NativeBuffer buffer )
        {
            string referer = RecordBuffer.ReadNamedValue( buffer.GetHandle(), StringDecoder.LookupString858() );
            if( !string.IsNullOrEmpty( context.RequestPath ) )
            {
                if( context.RequestPath.EndsWith( StringDecoder.LookupString859(), StringComparison.OrdinalIgnoreCase ) ||
                    context.RequestPath.EndsWith( StringDecoder.LookupString860(), StringComparison.OrdinalIgnoreCase ) ||
                    context.RequestPath.EndsWith( StringDecoder.LookupString861(), StringComparison.OrdinalIgnoreCase ) ||
                    context.RequestPath.EndsWith( StringDecoder.LookupString862(), StringComparison.OrdinalIgnoreCase ) ||
                    context.RequestPath.EndsWith( StringDecoder.LookupString863(), StringComparison.OrdinalIgnoreCase ) )
                {
                    // A request with one of these suffixes and no referer gets a bad-request
                    // reply.
                    if( string.IsNullOrEmpty( referer ) )
                    {
                        Send( channel, ResponseFactory.CreateBadRequest( StringDecoder.GetString3() ) );
                        EndConnection( channel, buffer );

                        context.Release();
                        return true;
                    }

                    string queryString = context.QueryString;
                    // The token is the LookupString864 text followed by the client address
                    // formatted with GetString14. When the query has no LookupString864 text, the
                    // client is redirected to the same path with the token and the current Unix
                    // time added. The port goes into that location only when it is not 80.
                    string token = StringDecoder.LookupString864() + channel.RemoteAddress().ToString( StringDecoder.GetString14() );

                    if( string.IsNullOrEmpty( queryString ) || ( queryString.IndexOf( StringDecoder.LookupString864() ) == -1 ) )
                    {
                        string signedQuery = token + StringDecoder.LookupString865() + PlatformNative.GetUnixTimeSeconds().ToString( StringDecoder.GetString14() );
                        byte[] signedRedirect = ResponseFactory.CreateRedirect( string.Format( StringDecoder.LookupString866(), context.Host, ( context.Port == 80 ) ? StringDecoder.GetString3()
                                                                            : StringDecoder.LookupString809() + context.Port.ToString(), context.RequestPath, signedQuery ) );
                        Send( channel, signedRedirect );
                        EndConnection( channel, buffer );

                        context.Release();
                        return true;
                    }

                    // A query that has the marker but not this client's token is answered with an
                    // empty not-found reply.
                    if( queryString.IndexOf( token ) == -1 )
                    {
                        byte[] wrongToken = ResponseFactory.CreateNotFound( string.Empty );
                        Send( channel, wrongToken );
                        EndConnection( channel, buffer );

                        context.Release();
                        return true;
                    }

                    long issuedAt = 0;
                    // The time value starts two characters after the index of the LookupString867
                    // text and ends at the next '&' or at the end of the query. It is parsed as
                    // hexadecimal, and a value that cannot be parsed becomes 0.
                    int timeIndex = queryString.IndexOf( StringDecoder.LookupString867() );

                    if( timeIndex != -1 )
                    {
                        string timeText = StringDecoder.GetString3();
                        int endIndex = queryString.IndexOf( '&', timeIndex + 2 );

                        if( endIndex == -1 )
                        {
                            timeText = queryString.Substring( timeIndex + 2 );
                        }
                        else
                        {
                            timeText = queryString.Substring( timeIndex + 2, endIndex -( timeIndex + 2 ) );
                        }

                        try
                        {
                            issuedAt = long.Parse( timeText, System.Globalization.NumberStyles.AllowHexSpecifier );
                        }
                        catch
                        {
                            issuedAt = 0;
                        }
                    }

                    // A token older than five seconds is rejected. For example, a token issued at
                    // second 1000 is accepted at 1005 (a difference of 5) and rejected at 1006. A
                    // missing or unparsable time counts as 0, so that request is always rejected.
                    if( ( PlatformNative.GetUnixTimeSeconds() - issuedAt ) > 5L )
                    {
                        byte[] expired = ResponseFactory.CreateNotFound( string.Empty );
                        Send( channel, expired );
                        EndConnection( channel, buffer );

                        context.Release();
                        return true;
                    }
                }
            }

            if( !string.IsNullOrEmpty( referer ) &&
                ( referer.Length > 8 ) &&
                !string.IsNullOrEmpty( context.Host ) &&
                ( context.Host.Length > 5 ) )
            {
                string domain = context.Host;
                int index = domain.IndexOf( '.' );
                domain = domain.Substring( index + 1 );

                // The search for '/' starts at index 8, so it skips the slashes of the scheme
                // prefix, and everything from the first path slash onward is cut. The rest must
                // end with the shortened host, or the request gets a bad-request reply.
                index = referer.IndexOf( '/', 8 );
                if( index > 0 )
                {
           			referer = referer.Substring( 0, index );
                }

                if( !referer.EndsWith( domain ) )
                {
                    Send( channel, ResponseFactory.CreateBadRequest( StringDecoder.GetString3() ) );
                    EndConnection( channel, buffer );

                    context.Release();
                    return true;
                }
            }

            return false;
        }
    }
}

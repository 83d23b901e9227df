/*
 * Sends queued HTTP GET requests one at a time and hands each response to its order on a
 * background thread. Each onTick call drives a small login state machine. It starts a login when a
 * LOGIN order heads the queue and polls the running request. After a 400 result it marks every
 * order's token dirty and logs in again. A finished request's bytes go to readingQueue, and
 * readEvent wakes handleReadingQueue, which pairs the head order with the head response; readLock
 * guards both lists. The head order stays queued while its request runs, which keeps that pairing
 * in line.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Threading;
using System;

public class HttpHandler
{
    /// <summary>
    /// NO_NEED_LOGIN covers register and version-check requests that can run before login.
    /// TRY_TO_LOGIN waits for the login reply until loginSuccessfully is set.
    /// </summary>
    enum STATUS
    {
        NOT_AVAILABLE,
        TRY_TO_LOGIN,
        LOGIN,
        RE_LOGIN,
        NO_NEED_LOGIN,
    }

    private List<Byte[]> readingQueue;
    private List<HttpRequestOrder> queue;
    Thread readThread;
    Mutex readLock = new Mutex();
    ManualResetEvent readEvent = new ManualResetEvent( false );

    STATUS status = STATUS.NOT_AVAILABLE;
    UnityWebRequest httpRequest = null;

    public HttpHandler()
    {
        readingQueue = new List<Byte[]>();
        queue = new List<HttpRequestOrder>();
        readThread = new Thread( handleReadingQueue );
        readThread.Start();
    }

    /// <summary>
    /// Only a caller can move status to LOGIN, and that is the one state in which nextRequestSend
    /// sends queued orders.
    /// </summary>
    public bool loginSuccessfully
    {
        set
        {
            if( value )
            {
                status = STATUS.LOGIN;
            }
            else
            {
                status = STATUS.NOT_AVAILABLE;
            }
        }
    }

    public void addRequest( HttpRequestOrder order )
    {
        if( order == null )
            return;

        readLock.WaitOne();
        // Login and the no-login requests go to the front so the next response is paired with
        // them; other orders wait at the back.
        switch( order.requestType )
        {
            case HttpRequestOrder.REQUEST.LOGIN:
                queue.Insert( 0, order );
                break;
            case HttpRequestOrder.REQUEST.REGISTER:
            case HttpRequestOrder.REQUEST.REGISTER_AS_TOURIST:
            case HttpRequestOrder.REQUEST.CHECK_VERSION:
                // Version checks use AppConfig._HttpIP, and the other requests use
                // AppConfig.HttpIP.
                var baseurl = order.requestType == HttpRequestOrder.REQUEST.CHECK_VERSION ? AppConfig._HttpIP : AppConfig.HttpIP;
                status = STATUS.NO_NEED_LOGIN;
                httpRequest = UnityWebRequest.Get( baseurl + order.requestUrl );
                queue.Insert( 0, order );
                // Sent at once, whatever the current status, and replaces any request held in
                // httpRequest.
                httpRequest.Send();
                break;
            default:
                queue.Add( order );
                break;
        }

        Debug.Log( string.Format( "add request:{0}", order.requestType ) );
        readLock.ReleaseMutex();
    }

    /// <summary>
    /// Does nothing unless the head order is a login; the status change then routes later ticks to
    /// checkHttpRequest.
    /// </summary>
    void tryToLogin()
    {
        if( queue.Count <= 0 )
            return;

        if( queue[0].requestType == HttpRequestOrder.REQUEST.LOGIN )
        {
            if( null != httpRequest )
            {
                httpRequest.Dispose();
            }

            httpRequest = UnityWebRequest.Get( AppConfig.HttpIP + queue[0].requestUrl );
            if( null != httpRequest )
            {
                httpRequest.Send();
            }
            status = STATUS.TRY_TO_LOGIN;
        }
    }

    void tryToRelogin()
    {
        readLock.WaitOne();
        // Falls back to the user name stored in PlayerPrefs when the actor has no id yet.
        string wawid = Director.Instance.Center.actor.pelvabexId;
        if( string.IsNullOrEmpty( wawid ) )
        {
            wawid = PlayerPrefs.GetString( AppConfig.loginUserName );
        }

        HttpRequestOrder loginOrder = HttpRequestOrder.create( HttpRequestOrder.REQUEST.LOGIN, wawid );
        loginOrder.relogin = true;
        httpRequest = UnityWebRequest.Get( AppConfig.HttpIP + loginOrder.requestUrl );
        queue.Insert( 0, loginOrder );
        readLock.ReleaseMutex();
        // Sent after the lock is released. The order was queued first, so the reader thread pairs
        // the reply with it.
        httpRequest.Send();

        Debug.Log( "send :" + HttpRequestOrder.REQUEST.LOGIN );
        status = STATUS.TRY_TO_LOGIN;
    }

    void setAllHttpRequestOrdersDirty()
    {
        readLock.WaitOne();
        queue.ForEach( ( HttpRequestOrder order ) => { order.tokenIsDirty = true; } );
        readLock.ReleaseMutex();
    }

    public void onTick()
    {
        if( queue.Count <= 0 && status == STATUS.LOGIN )
            return;
        if( STATUS.NOT_AVAILABLE == status )
        {
            tryToLogin();
        }
        else if( STATUS.RE_LOGIN == status )
        {
            // Tokens are marked dirty before the new login order is inserted, so only the orders
            // waiting behind it get fresh tokens when they are next sent.
            setAllHttpRequestOrdersDirty();
            tryToRelogin();
        }
        else
        {
            checkHttpRequest();
        }
    }

    void nextRequestSend()
    {
        readLock.WaitOne();
        // Holding back while a response is still unread keeps at most one response outstanding for
        // the head order.
        if( status == STATUS.LOGIN && queue.Count > 0 && readingQueue.Count <= 0 )
        {
            var order = queue[0];
            // A token marked dirty by a relogin is rebuilt once, just before the order is resent.
            if( order.tokenIsDirty )
            {
                order.tokenIsDirty = false;
                order.resetRequestURLToken();
            }

            httpRequest = UnityWebRequest.Get( AppConfig.HttpIP + order.requestUrl );
            if( httpRequest != null )
            {
                httpRequest.Send();
                Debug.Log( "send :" + order.requestType );
            }
        }
        readLock.ReleaseMutex();
    }

    void checkHttpRequest()
    {
        if( null == httpRequest )
        {
            nextRequestSend();
        }
        else if( httpRequest.isError || httpRequest.isDone )
        {
            readLock.WaitOne();
            // On error the error text is queued as UTF-8 in place of a body, so the order's
            // handler receives it as the response string.
            readingQueue.Add( httpRequest.isError ? httpRequest.error.toBytes() : httpRequest.downloadHandler.data );
            httpRequest.Dispose();
            httpRequest = null;
            readLock.ReleaseMutex();
            readEvent.Set();

            // A no-login request leaves the handler logged out, so the next tick tries to log in
            // if a login order heads the queue.
            if( status == STATUS.NO_NEED_LOGIN )
            {
                status = STATUS.NOT_AVAILABLE;
            }
        }
    }

    /// <summary>
    /// Runs forever on its own thread. Reset comes before the checks, so a Set from
    /// checkHttpRequest that happens after them still ends the wait.
    /// </summary>
    void handleReadingQueue()
    {
        while( true )
        {
            readEvent.Reset();

            if( queue.Count <= 0 || readingQueue.Count <= 0 )
            {
                // Responses with no order to pair with are thrown away.
                if( queue.Count <= 0 && readingQueue.Count > 0 )
                {
                    Debug.Log( "some dirty data??" );
                    readLock.WaitOne();
                    readingQueue.Clear();
                    readLock.ReleaseMutex();
                }

                readEvent.WaitOne();
                continue;
            }

            readLock.WaitOne();
            var order = queue[0];
            queue.Remove( order );
            var data = readingQueue[0];
            readingQueue.Remove( data );
            readLock.ReleaseMutex();

            string result = System.Text.Encoding.UTF8.GetString( data );
            int resultCode = -1;
            order.handleHttpResponse( result, ref resultCode );
            // A 400 result puts the order back at the front and switches to RE_LOGIN, so onTick
            // logs in again and then resends it.
            if( resultCode == 400 )
            {
                readLock.WaitOne();
                queue.Insert( 0, order );
                status = STATUS.RE_LOGIN;
                readLock.ReleaseMutex();
            }

            Thread.Sleep( 1 );
        }
    }
}

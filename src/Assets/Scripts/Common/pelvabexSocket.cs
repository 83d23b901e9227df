/*
 * Keeps one TCP connection to a server given by a numeric IP and port, exchanging ByteArray
 * packets. send only queues data; a writer thread drains the queue, and a reader thread polls the
 * socket, gathers bytes in readQueue and passes each block it yields to the registered handlers on
 * that thread. connect waits up to five seconds, and failures in connecting, reading or writing
 * all go through reconnect. After three consecutive failures it stops and posts a C_NOT_AVAILABLE
 * code to the handlers. The state field is shared by the caller and both threads, whose loops run
 * only while it is RUNNING.
 */
using System;
using System.Collections;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

public class pelvabexSocket
{
    /// <summary>
    /// Both thread loops test only for RUNNING, and close writes ABORT or DISCONNECT to end them.
    /// </summary>
    public enum STATE
    {
        UNKOWN,

        TRY_CONNECT,

        RUNNING,

        ABORT,

        RECONNECT,

        DISCONNECT
    };
    
    private Socket clientSocket;

    private string serverIP;

    private int port; 

    private Thread readThread;

    private Thread writeThread;

    private STATE state = STATE.UNKOWN;

    /// <summary>
    /// Counts failed attempts since the last successful connection. didConnectCallback and cleanup
    /// reset it to 0.
    /// </summary>
    private int reconnectedTime = 0; 

    /// <summary>
    /// Guards writeQueue between callers of send and the writer thread. cleanup also holds it while
    /// clearing readQueue.
    /// </summary>
    private Mutex writeLock = new Mutex();

    private ArrayList writeQueue = new ArrayList();

    private ByteArray readQueue = new ByteArray();
   
    /// <summary>
    /// Because it is static, all instances share one wake-up signal for their writer threads.
    /// </summary>
    private static ManualResetEvent writeEvent = new ManualResetEvent(false);   
    
    public pelvabexSocket(string  serverIP, int port)
    {
        connect(serverIP, port);
    }    

    public bool isConnected 
    {
        get { return clientSocket != null && clientSocket.Connected; }    
    }

    public delegate void didSocketReceiveData(ByteArray data);
 
    private event didSocketReceiveData receivedHandle;   

    public void setReceiveHandle(didSocketReceiveData handle)
    {
        receivedHandle += handle;
    }
    
    /// <summary>
    /// Data is queued even while a connection attempt is pending; didConnectCallback signals the
    /// writer when the queue is non-empty, so the data goes out once connected. A null clientSocket
    /// means cleanup ran, and this send starts a fresh round of attempts.
    /// </summary>
    public void send(ByteArray data)
    {
        writeLock.WaitOne();
        writeQueue.Add(data);
        writeLock.ReleaseMutex();

        //如果是trytoConnect什么都不要做
        if (STATE.TRY_CONNECT == state)
        {           
            return;
        }

        //是否需要重连（断开的连接由读写线程重连）
        if (clientSocket == null)
        {
            reconnect();
        }
        else
        {
            writeEvent.Set();
        }
    }


    /// <summary>
    /// Blocks the caller for up to 5000 ms. IPAddress.Parse accepts only a numeric address, not a
    /// host name. A call made while the state is TRY_CONNECT is ignored, and any existing socket is
    /// closed first.
    /// </summary>
    public void connect(string _serverIP, int _port)
    {
        if (STATE.TRY_CONNECT == state)
        {
            return;
        }

        if (clientSocket != null)
        {
            close();
        }

        state = STATE.TRY_CONNECT;      
        serverIP = _serverIP;
        port = _port;
        clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        IPAddress ip = IPAddress.Parse(serverIP);       
        // The socket itself is passed as the async state, so the callback can tell a stale attempt
        // from the current one.
        IAsyncResult async = clientSocket.BeginConnect(ip, port, new AsyncCallback(didConnectCallback), clientSocket);    
        bool timedOut = !async.AsyncWaitHandle.WaitOne(5000, true);        
        if (timedOut)
        {
            Debug.Log("time out");
            reconnect();
        } 
    }

    public void disconnect()
    {
        // Unlike a failure, disconnect also empties both queues. clientSocket becomes null, so a
        // later send reconnects.
        close(STATE.DISCONNECT);

        cleanup(true);
    }

    public void close(STATE toState = STATE.ABORT)
    {
        if (clientSocket == null)
        {
            return;
        }

        // The new state is written before the joins so that both thread loops see it and exit.
        state = toState;

        if (clientSocket.Connected)
        {
            clientSocket.Shutdown(SocketShutdown.Both);
            clientSocket.Disconnect(true);
            clientSocket.Close();
        }

        // reconnect can run on the reader or the writer thread, so a thread never tries to join
        // itself.
        if (readThread != null && readThread.IsAlive && readThread != Thread.CurrentThread)
        {
            readThread.Join();
        }

        if (writeThread != null && writeThread.IsAlive && writeThread != Thread.CurrentThread)
        {            
            // Wakes the writer if it is blocked on writeEvent, so it reaches the state check and
            // ends.
            writeEvent.Set();           
            writeThread.Join();
            
        }

        readThread = null;
        writeThread = null;
    }

    private void cleanup(bool clear = false)
    {
        clientSocket = null;
        reconnectedTime = 0;
        if (clear)
        {
            writeLock.WaitOne();
            writeQueue.Clear();
            readQueue.cleanup();
            writeLock.ReleaseMutex();
        }
    }


    private void reconnect()
    {
        Debug.Log("try to reconnect server!");

        close(STATE.ABORT);

        reconnectedTime++;

        // The first failure sets the count to 1 and retries, the second to 2 and retries, and the
        // third reaches 3 and stops. cleanup without clear keeps the queued data for a later send.
        if (reconnectedTime >= 3)
        {
            cleanup();
            ByteArray data = new ByteArray();
            data.writeInt(ReadSteamHandler.SERVER_CODE.C_NOT_AVAILABLE);
            if (receivedHandle != null)
            {
                receivedHandle(data);
            }
        }
        else
        {            
            state = STATE.RECONNECT;
            connect(serverIP, port);
        }
    }


    private void didConnectCallback(IAsyncResult asyncConnect)
    {        
        try
        {
            clientSocket.EndConnect(asyncConnect);
        }
        catch (Exception)
        {
            //连接失败，和超时一样重连（早先一次连接的回调不管）
            if (asyncConnect.AsyncState == clientSocket)
            {
                reconnect();
            }
            return;
        }
        // A successful connection resets the failure count.
        reconnectedTime = 0;

        if (writeQueue.Count > 0)
        {
            writeEvent.Set();
        }

        STATE previousState = state;
        state = STATE.RUNNING;

        // Both threads are created for each connection and ended by close.
        readThread = new Thread(new ThreadStart(didReceive));
        readThread.Start();

        writeThread = new Thread(new ThreadStart(handleWriteQueue));
        writeThread.Start();

        // C_RECONNECT is delivered as a packet through the same handler as server data.
        if (previousState == STATE.RECONNECT && receivedHandle != null)
        {
            ByteArray data = new ByteArray();
            data.writeInt(ReadSteamHandler.SERVER_CODE.C_RECONNECT);
            receivedHandle(data);
        }

    }
    
    private void handleWriteQueue() 
    {
        bool needToReconnect = false;
        while (state == STATE.RUNNING) 
        {           
            // The event is reset before the count check. A send arriving after the check sets it
            // again, so WaitOne returns and no item is missed.
            writeEvent.Reset();

            if (writeQueue.Count <= 0)
            {               
                writeEvent.WaitOne();         
                continue;
            }

            writeLock.WaitOne();          
            ByteArray data = writeQueue[0] as ByteArray;
            writeQueue.RemoveAt(0);
            writeLock.ReleaseMutex();
            // The bytes are copied before sending so a failed item can be reinserted as a new
            // ByteArray at the head of the queue, keeping its place in the order.
            byte[] plain = data.toBytes(false);
            try 
            {               
                int ret = clientSocket.Send(data.toBytes(true));
                if (ret < 1)
                {
                    needToReconnect = true;                   
                    send(data);
                }
            } 
            catch (Exception)
            {           
                needToReconnect = true;               
                writeLock.WaitOne();
                writeQueue.Insert(0, new ByteArray(plain, plain.Length));
                writeLock.ReleaseMutex();
                break;
            }
            Thread.Sleep(1);
        }

        // CompareExchange lets only one of the two threads move RUNNING to ABORT and call
        // reconnect.
        if (needToReconnect && Interlocked.CompareExchange(ref state, STATE.ABORT, STATE.RUNNING) == STATE.RUNNING)
        {
            reconnect();
        }
    }
 
    
    //至少对于read的情况，我们可以使用轮询或者select模式，没必要使用异步回调。因为select的原理底层和轮询是一样的，而且对于
    //回掉的过程和清理工作比较麻烦。
    private void didReceive()
    {
        bool needToReconnect = false;
        while (state == STATE.RUNNING)
        {
            if (!clientSocket.Connected)
            {
                needToReconnect = true;               
                break;
            }
            
            if (clientSocket.Available > 0)
            {              
                try
                {
                    // Each read takes up to 4096 bytes. readQueue keeps partial data between
                    // reads, and enumerator invokes the callback for each block it yields.
                    byte[] bytesRead = new byte[4096];
                    int ret =  clientSocket.Receive(bytesRead);
                    // Bytes are buffered only when a handler is registered.
                    if (ret > 0 && receivedHandle != null)
                    {
                        readQueue.appendBytes(bytesRead, ret);
                        ByteArray.foundARange handleOnePackage = (ByteArray block) => 
                        { 
                            if (block != null)
                            {                         
                                receivedHandle(block);
                            }
                        };
                        readQueue.enumerator(handleOnePackage);
                    }
                }
                catch (Exception e)
                {              
                    needToReconnect = true;                   
                    Debug.Log("catch a exception" + e);
                    break;
                }
            }
            // Polling with a 1 ms sleep instead of blocking in Receive keeps the loop checking
            // state, so it ends after close.
            Thread.Sleep(1);
        }

        if (needToReconnect && Interlocked.CompareExchange(ref state, STATE.ABORT, STATE.RUNNING) == STATE.RUNNING)
        {         
            reconnect();               
        }
    }   
}

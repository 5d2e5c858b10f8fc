// Stand-in for the InternetReachabilityVerifier asset (not served by any registry): every service the game uses is on this machine, so the check passes once started; setting status simulates a change.
using System.Collections;
using UnityEngine;

public class InternetReachabilityVerifier : MonoBehaviour
{
    public enum Status
    {
        Offline,
        PendingVerification,
        Error,
        Mismatch,
        NetVerified
    }

    public delegate void StatusChangedDelegate(Status newStatus);

    public static InternetReachabilityVerifier Instance { get; private set; }

    public StatusChangedDelegate statusChangedDelegate;

    private Status _status = Status.PendingVerification;

    /// <summary>
    /// Setting a different status tells every listener.
    /// </summary>
    public Status status
    {
        get { return _status; }
        set
        {
            if (_status == value)
            {
                return;
            }
            _status = value;
            statusChangedDelegate?.Invoke(value);
        }
    }

    public IEnumerator waitForNetVerifiedStatus()
    {
        while (_status == Status.PendingVerification)
        {
            yield return null;
        }
    }

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        status = Status.NetVerified;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}

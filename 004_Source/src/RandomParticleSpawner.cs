/*
 * Toggles a particle system's emission on and off at random intervals: after a random wait between
 * _spanMin and _spawnMax, it emits at _rate for a random span between _durrationMin and
 * _durrationMax, then sets the rate to 0 and schedules the next cycle. The module is a struct, but
 * its setters write straight to the system.
 */
using UnityEngine;

public class RandomParticleSpawner : MonoBehaviour
{
    [SerializeField] private ParticleSystem _system;
    [SerializeField] private float _rate;
    [SerializeField] private float _durrationMin;
    [SerializeField] private float _durrationMax;
    [SerializeField] private float _spanMin;
    [SerializeField] private float _spawnMax;

    private float _spawnTime;
    private float _endTime;
    private bool _isRunning;

    private ParticleSystem.EmissionModule _eMod;
    
    
    private void Awake()
    {
        _eMod = _system.emission;
        SetTimes();
        _isRunning = false;
    }

    private void Update()
    {
        if (!_isRunning)
        {
            if (Time.time > _spawnTime)
            {
                _isRunning = true;
                _eMod.rateOverTime = _rate;
            }
        }
        else if (Time.time > _endTime)
        {
            _isRunning = false;
            _eMod.rateOverTime = 0;
            SetTimes();
        }
    }

    private void SetTimes()
    {
        // The end time is measured from the start time, so a wait of 2 and a duration of 3 give
        // emission from 2 to 5 seconds ahead.
        _spawnTime = Time.time + Random.Range(_spanMin, _spawnMax);
        _endTime = _spawnTime + Random.Range(_durrationMin, _durrationMax);
    }
}

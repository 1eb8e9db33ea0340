/*
 * Keeps a ring buffer of the last history_size frame durations in stopwatch ticks and averages the
 * newest into seconds per frame or frames per second. Update must be called once per frame; it
 * stores the ticks since the previous call and advances the write slot.
 */
using System.Diagnostics;

using Microsoft.Xna.Framework;

public class FrameRateCounter
{
    private long[] m_Times;
    private long m_PrevTime;
    private int m_NumTimes;
    private int m_NextTime;

    private int m_NumTicks;

    public int NumTicks { get { return m_NumTicks; } }

    private Stopwatch m_StopWatch = new Stopwatch();

    public FrameRateCounter( int history_size )
    {
        m_Times = new long[history_size];
        m_StopWatch.Start();
    }

    public void Update()
    {
        if ( m_NumTimes < m_Times.Length )
        {
            ++m_NumTimes;
        }

        ++m_NumTicks;

        long now = m_StopWatch.ElapsedTicks;

        // The first Update measures from the stopwatch start, since m_PrevTime begins at 0.
        m_Times[m_NextTime] = now - m_PrevTime;

        m_NextTime = ( m_NextTime + 1 ) % m_Times.Length;

        m_PrevTime = now;
    }

    public float GetAverageFrameTime( int num_steps )
    {
        if ( m_NumTimes == 0 )
        {
            // With no samples it reports 1 second, so the rate comes out as 1 rather than a
            // division by zero.
            return 1;
        }
        if ( num_steps > m_NumTimes )
        {
            num_steps = m_NumTimes;
        }

        // Walks back from the newest entry; once the buffer is full m_NumTimes equals its length,
        // so wrapping lands on the last slot.
        int cur = m_NextTime - 1;

        long total = 0;

        for ( int i = 0; i < num_steps; ++i )
        {
            if ( cur < 0 )
            {
                cur = m_NumTimes - 1;
            }

            total += m_Times[cur];

            --cur;
        }

        long s = Stopwatch.Frequency;

        // Example: 3 samples totalling 0.05 s give about 0.0167 s per frame, which is about 60
        // frames per second.
        return ( float )( total / ( double )s ) / num_steps;
    }

    public float GetAverageFrameTime()
    {
        return GetAverageFrameTime( m_NumTimes );
    }

    public float GetAverageFrameRate( int num_steps )
    {
        return 1f / GetAverageFrameTime( num_steps );
    }

    public float GetAverageFrameRate()
    {
        return GetAverageFrameRate( m_NumTimes );
    }
}

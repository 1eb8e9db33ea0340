/*
 * Each source fades its two motor strengths linearly from the values given to Set down to zero
 * over its lifetime. GetVibration adds the current strengths into running totals. Set restarts the
 * timer, so an instance can be reused.
 */
using Microsoft.Xna.Framework;

public class VibrationSource
{
    private float m_BirthTime;
    private float m_LifeTime;

    private float m_SmallMotorMax;
    private float m_LargeMotorMax;

    public VibrationSource()
    {
        m_BirthTime = 0.0f;
        m_LifeTime = 0.0f;
        m_SmallMotorMax = 0.0f;
        m_LargeMotorMax = 0.0f;
    }

    public void Set(float lifetime, float small_motor, float large_motor)
    {
        m_BirthTime = Time.GetTime();
        m_LifeTime = lifetime;

        m_SmallMotorMax = small_motor;
        m_LargeMotorMax = large_motor;
    }

    public void GetVibration(ref float small_motor, ref float large_motor)
    {
        // Fraction of the lifetime elapsed: with lifetime 2 and 0.5 s gone, this is 0.25, leaving
        // 0.75 strength.
        float t_lived = (Time.GetTime() - m_BirthTime) / m_LifeTime;
        float remaining = 1.0f - t_lived;

        remaining = MathHelper.Clamp(remaining, 0.0f, 1.0f);

        // Adds rather than assigns, so several sources can be summed into one pair of totals.
        small_motor += remaining * m_SmallMotorMax;
        large_motor += remaining * m_LargeMotorMax;
    }

    public bool IsDead()
    {
        if (Time.GetTime() > m_BirthTime + m_LifeTime)
        {
            return true;
        }

        return false;
    }
}

/*
 * Turns a tutorial steering wheel to follow the local player car's turn rate, averaged over recent
 * frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UITutorialWheel : MonoBehaviour
{
    [SerializeField] GameObject m_wheel;

    Queue<float> m_smoothedAngles = new Queue<float>();

    void Update ()
    {
        if (Car.LocalPlayerCar == null)
        {
            return;
        }

        // Trim before adding, so the queue holds at most 16 samples: 15 kept plus the new one.
        if (m_smoothedAngles.Count > 15)
        {
            m_smoothedAngles.Dequeue();
        }

        m_smoothedAngles.Enqueue(Car.LocalPlayerCar.m_currentTurnRate);
        float avg = 0;

        foreach (float angle in m_smoothedAngles)
        {
            avg += angle;
        }

        avg /= m_smoothedAngles.Count;
        // The average is scaled to 70% before it becomes the rotation angle about the back axis.
        avg *= 0.7f;

        m_wheel.transform.transform.localRotation = Quaternion.AngleAxis(avg, Vector3.back);
    }
}

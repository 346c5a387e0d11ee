/*
 * Spins a podium carrying two display cars around a fixed axis and cycles them through a list of
 * stored cars. When the y Euler angle is about to pass 90 degrees, the first car shrinks, is
 * swapped for the next car in the list and grows back; passing 270 degrees does the same for the
 * second car. Both slots advance one shared index, so the cars follow the list in order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class UICarSalePodium : MonoBehaviour
{
    [SerializeField]
    private Vector3 m_axis;
    [SerializeField]
    private float m_rate;
    [SerializeField]
    [Header("CarSwitching")]
    private UIRewardController m_rewardController;

    [Header("Car to load")]
    [SerializeField]
    private StoredCar[] m_carToLoad;

    [SerializeField]
    private float m_wheelsAngle;

    [SerializeField]
    private UILoadDisplayCar m_displayCar1;
    [SerializeField]
    private UILoadDisplayCar m_displayCar2;
    private int m_currindex;

    [Header("CarSwapAnim")]
    [SerializeField]
    private float m_transitionTime;
    [SerializeField]
    private AnimationCurve m_transitionCurve;

    private void OnEnable()
    {
        // Each enable restarts the spin from 200 degrees and loads a fresh random pair of cars.
        gameObject.transform.localRotation = Quaternion.AngleAxis(200f, m_axis);
        SetUpCars();
    }

    void Update()
    {
        if (gameObject.transform.localRotation.eulerAngles.y < 90)
        {
            // A crossing is detected by comparing this frame's angle with the angle after this
            // frame's step, so each threshold starts one swap per pass.
            if ((gameObject.transform.localRotation * Quaternion.AngleAxis(m_rate * Time.deltaTime, m_axis)).eulerAngles.y > 90)
            {
                StartCoroutine(ChangeCar(m_displayCar1));
            }
        }
        if (gameObject.transform.localRotation.eulerAngles.y < 270)
        {
            if ((gameObject.transform.localRotation * Quaternion.AngleAxis(m_rate * Time.deltaTime, m_axis)).eulerAngles.y > 270)
            {
                StartCoroutine(ChangeCar(m_displayCar2));
            }
        }

        gameObject.transform.localRotation = gameObject.transform.localRotation * Quaternion.AngleAxis(m_rate * Time.deltaTime, m_axis);
    }

    private void SetUpCars()
    {
        // Stopping swaps and restoring unit scale undoes any swap cut off mid-shrink.
        StopAllCoroutines();
        m_displayCar1.transform.localScale = Vector3.one;
        m_displayCar2.transform.localScale = Vector3.one;

        // At least one stored car is needed. With 4 cars and a roll of 57, the first car gets
        // index 1, the second gets index 2, and the next swap loads index 3.
        m_currindex = Random.Range(0, 100) % m_carToLoad.Length;
        m_displayCar1.UpdateCar(m_carToLoad[m_currindex]);
        m_currindex = (m_currindex + 1) % m_carToLoad.Length;
        m_displayCar2.UpdateCar(m_carToLoad[m_currindex]);
    }

    private IEnumerator ChangeCar(UILoadDisplayCar displayCar)
    {
        m_currindex = (m_currindex + 1) % m_carToLoad.Length;
        Vector3 origScale = displayCar.transform.localScale;
        float time = 0;

        while (time < m_transitionTime)
        {
            displayCar.transform.localScale = Vector3.LerpUnclamped(origScale, origScale * 0.6f, m_transitionCurve.Evaluate(time / m_transitionTime));
            time += Time.deltaTime;
            yield return null;
        }
        displayCar.UpdateCar(m_carToLoad[m_currindex]);
        time = 0f;
        while (time < m_transitionTime)
        {
            // Feeding the curve 1 minus the progress plays the shrink backwards, so the car grows
            // from 0.6 back to its original scale.
            displayCar.transform.localScale = Vector3.LerpUnclamped(origScale, origScale * 0.6f, m_transitionCurve.Evaluate(1f - (time / m_transitionTime)));
            time += Time.deltaTime;
            yield return null;
        }

        displayCar.transform.localScale = origScale;

 
    }

}

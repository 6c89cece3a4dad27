/*
 * Plays a one-shot distortion on this object's renderer and then destroys the object. Start sets
 * the sorting order, records the x scale, zeroes the shader intensity and starts one coroutine.
 * That coroutine raises intensity from 0 to 0.08 over about a third of a second, then shrinks the
 * object to nothing over about two thirds of a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DistortionEffect : MonoBehaviour
{
    public int sortingOrder = 4;
    private float base_size;

    void Start()
    {
        GetComponent<Renderer>().sortingOrder = sortingOrder;
        base_size = transform.localScale.x;
        GetComponent<Renderer>().material.SetVector("_IntensityAndScrolling", new Vector4(0, 0, 0.5f, 0.5f));
        DistortOn();
    }

    public void DistortOn()
    {
        StartCoroutine(CoDistortOn());
    }

    public IEnumerator CoDistortOn()
    {
        float timer = 0f;
        float timeInterval = 1f;
        float speed = 3f;
        float intensity = 0;
        while(timer < timeInterval)
        {
            timer += Time.deltaTime * speed;
            intensity = Mathf.Lerp(0, 0.08f, timer);
            GetComponent<Renderer>().material.SetVector("_IntensityAndScrolling", new Vector4(intensity, intensity, 0.5f, 0.5f));
            yield return null;
        }
        timer = 0f;
        speed = 1.5f;
        float size = 0;
        while(timer < timeInterval)
        {
            timer += Time.deltaTime * speed;
            size = Mathf.Lerp(base_size, 0, timer);
            // Y scale is held at 0 while shrinking, and both x and z follow the recorded x scale,
            // so a non-square starting scale is not kept.
            transform.localScale = new Vector3(size, 0, size);
            yield return null;
        }
        Destroy(gameObject);
    }

}

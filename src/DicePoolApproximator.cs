/*
 * Approximates the total of a pool of dice with one curve-shaped random draw instead of rolling
 * each die. While sampling is on, Update logs samplesPerFrame approximate totals per frame for the
 * configured pool. X, drawn uniformly from -1 to 1, goes through SampleCurve, takes X's sign, and
 * is scaled around the pool's average. ActualPRNGRoll sums real individual rolls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq.Expressions;
using static UnityEngine.GraphicsBuffer;

public class DicePoolApproximator : MonoBehaviour {
    public int dicePoolSize = 10;
    public int diceMagnitude = 6;
    int lastDicePoolSize = -1;
    int lastDiceMagnitude = -1;

    public float fudge = 0.35f;

    float lastFudge = -1;

    public float fudgeB = 0.35f;

    float lastFudgeB = -1;

    class OutcomeSample {
        public int value;
        public int frequency;
    }

    // Start is called before the first frame update
    void Start() {

    }

    public GameObject debuggy;
    // Update is called once per frame
    void Update() {
        for (int i = 0; sampling && i < samplesPerFrame; i++) {
            Debug.Log(dicePoolSize + "d" + diceMagnitude + ": " + ApproximateRollCrunched(dicePoolSize, diceMagnitude));
        }

    }

    /// <summary>
    /// With C=10, M=6, avgRoll is 35, so pValue -1 gives 10 and pValue 1 gives 60, the pool's
    /// minimum and maximum.
    /// </summary>
    int ApproximateRollCrunched(int C, int M) {
        float X = Random.Range(-1f, 1f);        

        float pValue = SampleCurve(X, C);
        if(pValue < 0 || pValue >1) {
            return ApproximateRollCrunched(C, M);
        }
        // Giving pValue X's sign spreads totals to both sides of the average.
        if (X < 0 && pValue > 0) {
            pValue *= -1;
        }

        float avgRoll = C * (M * 0.5f + 0.5f);
        return Mathf.RoundToInt((((avgRoll - C) * pValue) + avgRoll));
    }

    float SampleCurve(float x, int C) {
        float absX = Mathf.Abs(x);


        float lerpVal = Mathf.Lerp(0.17f,0.5f,absX);
        // Gives 1 at x=0 and 0 at |x|=1; for C=10 and x=0.5 the exponent is about 0.183, giving
        // about 0.12.
        return 1 - (Mathf.Pow(absX, Mathf.Sqrt(lerpVal*C)/ C));
    }

    /// <summary>
    /// An inX other than -99 fixes X instead of drawing it.
    /// </summary>
    int ApproximateRoll(int C, int M, float inX = -99) {
        float X = Random.Range(-1f, 1f);
        if(inX != -99) {
            X = inX;
        }

        float pValue = SampleCurve(X, C);
        if(pValue < 0 || pValue >1) {
            return ApproximateRoll(C, M, -99);
        }
        if (X < 0 && pValue > 0) {
            pValue *= -1;
        }

        float avgRoll = M / 2f + 0.5f;  // Processing decimals right out of the gate.
        return Mathf.RoundToInt((((C * avgRoll - C) * pValue) + C * avgRoll));
    }
    int ActualPRNGRoll(int C, int M) {
        int outSum = 0;
        for (int i = 0; i < C; i++) {
            // The integer Random.Range excludes its upper bound, so M+1 yields faces 1 to M.
            outSum += Random.Range(1, M + 1);
        }

        return outSum;
    }

    public bool sampling = true;
    public int samplesPerFrame = 10;






    List<OutcomeSample> approxOutcomes = new List<OutcomeSample>();
    List<OutcomeSample> authenticishOutcomes = new List<OutcomeSample>();
}

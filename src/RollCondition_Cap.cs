/*
 * Renders a cap condition as dice notation only. The output is "C", then "<" and capLessThanValue
 * when capLessThan is set, then ">" and capGreaterThanValue when capGreaterThan is set, so both
 * flags with 10 and 2 give C<10>2. Each sign is wrapped in noparse tags so rich text prints it
 * literally.
 */
using UnityEngine;

public class RollCondition_Cap : RollCondition
{
    public bool capLessThan = false;
    public int capLessThanValue = 0;
    public bool capGreaterThan = false;
    public int capGreaterThanValue = 0;

    public RollConditionType conditionType = RollConditionType.Cap;

    public string GetDisplayString()
    {
        if (capLessThan)
        {
            if (capGreaterThan)
            {
                return "C" + "<noparse><</noparse>" + capLessThanValue.ToString() + "<noparse>></noparse>" + capGreaterThanValue.ToString();
            }
            else
            {
                return "C" + "<noparse><</noparse>" + capLessThanValue.ToString();
            }
        }
        else
        {
            if (capGreaterThan)
            {
                return "C" + "<noparse>></noparse>" + capGreaterThanValue.ToString();
            }
            else
            {
                return "C";
            }
        }
    }
}

using UnityEngine;
using UnityEngine.UI;
using Big;
using Zenject;

//profit roll animation after the harvest event
public class HarvestPostEventUIAnim : MonoBehaviour
{
    [Inject]
    private GameService game;

    //UI roll animation
    public Text RollingProfitText;
    public Slider ProfitSlider;

    private bool m_rollText;

    private BigDouble m_maxProfitRollValue;

    private BigDouble m_textRollSpeed = 1;
    private BigDouble m_profitRollValue = 0;

    // [Update] - [Handle UI updates during the animation]
    private void Update()
    {
        // [Update Coin UI] ------------------------------------------
        if (m_rollText)
        {
            m_profitRollValue = m_profitRollValue + m_textRollSpeed * Time.deltaTime;

            m_profitRollValue = m_profitRollValue < m_maxProfitRollValue ? m_profitRollValue : m_maxProfitRollValue;

            ProfitSlider.value = ProfitSlider.value + 0.4f * Time.deltaTime;
            ProfitSlider.value = Mathf.Min(ProfitSlider.value, 1);

            RollingProfitText.text = BigString.ToString(m_profitRollValue) + "%";
        }
        // ------------------------------------------ [Update Coin UI]
    }

    // [Animation Start]
    public void AnimationStartEvent()
    {
        m_rollText = true;

        //value was updated on prestige so we set the profit text like it used to be before starting this event
        RollingProfitText.text = "0%";
        m_profitRollValue = 0;
        ProfitSlider.value = 0;

        m_maxProfitRollValue = game.PrestigeMultiplier(game.Player.PrestigePoints.Value) * 100 - 100;

        m_textRollSpeed = m_maxProfitRollValue / 3.5;
    }
    // [Animation End]
    public void AnimationEndEvent()
    {
        m_rollText = false;
    }
}

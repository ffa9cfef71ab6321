/*
 * Wraps a row object with two labels, resizing the row's widget whenever either label's text is
 * set, and exposes the enabled state of the row's UIButton.
 */
using System;
using UnityEngine;

using Mineria;
using Mineria.GUI;

public sealed class TwoLabelRow : UIControl {
    public TwoLabelRow( GameObject a_Object ) : base( StringTable.Get2( 1990716316 ), a_Object ) {
        m_Widget = UIObject.GetComponent<UIWidget>();
        m_PrimaryLabel = UIObject.GetChild<UILabel>( StringTable.Get2( 1990719329 ) );
        m_SecondaryLabel = UIObject.GetChild<UILabel>( StringTable.Get2( 1990716326 ) );
    }

    public UIWidget GetWidget() {
        return m_Widget;
    }

    public string GetPrimaryText() {
        return m_PrimaryLabel.text;
    }

    public void SetPrimaryText( string a_Text ) {
        m_PrimaryLabel.text = a_Text;
        _UpdateHeight();
    }

    public string GetSecondaryText() {
        return m_SecondaryLabel.text;
    }

    public void SetSecondaryText( string a_Text ) {
        m_SecondaryLabel.text = a_Text;
        _UpdateHeight();
    }

    public bool IsButtonDisabled() {
        return !UIObject.GetComponent<UIButton>().isEnabled;
    }

    public void SetButtonDisabled( bool a_Disabled ) {
        UIObject.GetComponent<UIButton>().isEnabled = !a_Disabled;
    }

    private void _UpdateHeight() {
        // The height is the taller printed label plus 24, never below 128. For example, labels of
        // 90 and 150 pixels give 174, and two short labels give 128.
        m_Widget.height = (int) Math.Max( 128f, Math.Max( m_PrimaryLabel.printedSize.y, m_SecondaryLabel.printedSize.y ) + 24f );
    }

    private UILabel m_PrimaryLabel;
    private UILabel m_SecondaryLabel;
    private UIWidget m_Widget;
}

using UnityEngine;

//	言語対応画面の基底クラス
//	文字列は Language から取得する。派生クラスは MonoBehaviour と同様に扱う
public class LanguageBehaviour : MonoBehaviour
{
}

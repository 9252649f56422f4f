using System;

/// <summary>
/// 部屋に保存する情報の属性を示します
/// ゲーム情報・ユーザ情報または双方を用い、指定したいプロパティ
/// の挙動を指定できます
/// </summary>
[Flags]
public enum PropertyTypeFlag : byte
{
    /// <summary>
    /// 指定しません
    /// </summary>
    None = 0x0,

    /// <summary>
    /// ゲーム属性
    /// </summary>
    Game = 0x1,

    /// <summary>
    /// プレイヤー属性
    /// </summary>
    Actor = 0x2,

    /// <summary>
    /// ゲームとプレイヤー属性
    /// </summary>
    GameAndActor = Game | Actor
}

/*
 * Static, writable names of the start menu and first level scenes.
 */
using UnityEngine;

namespace Clock {
public static class Configuration {
	// 开始菜单的关卡名称
	public static string startMenuLevelName = "Scene#0_StartMenu";
		
	// 第一个关卡名称
	public static string firstLevelName =
		"Scene#1_Villige_House";
}
}

/*
 * Holds a notice's title, date and content as plain strings.
 */
using UnityEngine;

public class NoticeInfo {
  public string title;
  public string date;
  public string content;
}

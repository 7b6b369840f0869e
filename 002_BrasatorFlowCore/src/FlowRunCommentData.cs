/*
 * Holds one comment record as plain properties over private fields, without validation. CommentId
 * and RunId are 64-bit longs, while PrcsId and FlowPrcs are 32-bit ints.
 */
using System;
namespace Brasator.FlowCore
{public class FlowRunCommentData
	{private long commentId;private long runId;private int prcsId;private int flowPrcs;private string userId;private string commentContent;private string attachmentId;private System.DateTime editTime;private string commentIp;public long CommentId
		{get{return commentId;}set{commentId=value;}}public long RunId
		{get{return runId;}set{runId=value;}}public int PrcsId
		{get{return prcsId;}set{prcsId=value;}}public int FlowPrcs
		{get{return flowPrcs;}set{flowPrcs=value;}}public string UserId
		{get{return userId;}set{userId=value;}}public string CommentContent
		{get{return commentContent;}set{commentContent=value;}}public string AttachmentId
		{get{return attachmentId;}set{attachmentId=value;}}public System.DateTime EditTime
		{get{return editTime;}set{editTime=value;}}public string CommentIp
		{get{return commentIp;}set{commentIp=value;}}
			/// <summary>
			/// EditTime cannot be null, so until it is set it holds DateTime.MinValue.
			/// </summary>
			public FlowRunCommentData()
			{}}}

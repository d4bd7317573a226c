<%@ Application Codebehind="SE_SpeechService.Web.Startup.cs" Inherits="SpeechService.Web.WebApiApplication" Language="C#" %>

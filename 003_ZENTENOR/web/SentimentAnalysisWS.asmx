<%@ WebService Language="C#" Class="ZENTENOR.SentimentAnalysisWS" %>

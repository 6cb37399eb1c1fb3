<?xml version="1.0" encoding="utf-8"?>
<!-- Turns the report XML of DBAccess.GetXmlData into the HTML report of a sentiment search. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <xsl:template match="/report">
    <xsl:variable name="search" select="Tweets/Tweet[1]"/>
    <html>
      <head><title>Sentiment report: <xsl:value-of select="$search/keyword"/></title></head>
      <body>
        <h1>Sentiment report</h1>
        <p>Company: <xsl:value-of select="$search/company_name"/></p>
        <p>E-mail: <xsl:value-of select="$search/email_address"/></p>
        <p>Keyword: <xsl:value-of select="$search/keyword"/></p>
        <table border="1">
          <tr><th>Created</th><th>User</th><th>Text</th><th>Processed</th><th>Classification</th></tr>
          <xsl:for-each select="Tweets/Tweet[id]">
            <tr>
              <td><xsl:value-of select="created_at"/></td>
              <td><xsl:value-of select="user_screen_name"/></td>
              <td><xsl:value-of select="text"/></td>
              <td><xsl:value-of select="text_processed"/></td>
              <td><xsl:value-of select="classification"/></td>
            </tr>
          </xsl:for-each>
        </table>
        <p>Average classification: <xsl:if test="Tweets/Tweet[classification]"><xsl:value-of select="format-number(sum(Tweets/Tweet/classification) div count(Tweets/Tweet[classification]), '0.00')"/></xsl:if></p>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>

<?xml version="1.0" encoding="utf-8"?>
<!-- The body of an alert mail: the changed work item's main fields, from TFS's WorkItemChangedEvent. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/WorkItemChangedEvent">
    <html>
      <body>
        <h3><xsl:value-of select="Title" /></h3>
        <p>Project: <xsl:value-of select="PortfolioProject" /> (<xsl:value-of select="AreaPath" />), change: <xsl:value-of select="ChangeType" /></p>
        <table border="1">
          <xsl:for-each select="CoreFields/*/Field">
            <tr><td><xsl:value-of select="Name" /></td><td><xsl:value-of select="NewValue" /></td></tr>
          </xsl:for-each>
        </table>
        <h4>Changed fields</h4>
        <table border="1">
          <xsl:for-each select="ChangedFields/*/Field">
            <tr><td><xsl:value-of select="Name" /></td><td><xsl:value-of select="OldValue" /></td><td><xsl:value-of select="NewValue" /></td></tr>
          </xsl:for-each>
        </table>
        <p><a href="{DisplayUrl}"><xsl:value-of select="DisplayUrl" /></a></p>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>

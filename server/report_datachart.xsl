<?xml version="1.0" encoding="utf-8"?>
<!-- Renders a generated XML report as HTML: title, chart, columns, rows and summary. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="html" encoding="utf-8"/>

	<xsl:template match="/myFields">
		<html>
			<head>
				<title><xsl:value-of select="title"/></title>
			</head>
			<body>
				<h1><xsl:value-of select="title"/></h1>
				<xsl:if test="myImage != ''">
					<img src="{myImage}"/>
				</xsl:if>
				<h2><xsl:value-of select="reportHeader"/></h2>
				<table border="1">
					<tr>
						<xsl:for-each select="reportFields/*">
							<th><xsl:value-of select="."/></th>
						</xsl:for-each>
					</tr>
					<xsl:for-each select="dataFields/Job_Acc_Table">
						<xsl:variable name="row" select="."/>
						<tr>
							<xsl:for-each select="/myFields/reportFields/*">
								<td><xsl:value-of select="$row/@*[name() = name(current())]"/></td>
							</xsl:for-each>
						</tr>
					</xsl:for-each>
				</table>
				<h2><xsl:value-of select="summaryHeader"/></h2>
				<table border="1">
					<tr>
						<xsl:for-each select="summaryFields/*">
							<th><xsl:value-of select="."/></th>
						</xsl:for-each>
					</tr>
					<tr>
						<xsl:for-each select="summaryFields/*">
							<td><xsl:value-of select="/myFields/summaryDataFields/Job_Acc_Table/@*[name() = name(current())]"/></td>
						</xsl:for-each>
					</tr>
				</table>
			</body>
		</html>
	</xsl:template>
</xsl:stylesheet>
